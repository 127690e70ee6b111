/*
 * Builds the menu scene in code under one canvas. The canvas gets the logo, the disclaimer with
 * its tutorial, the anonymous sign-in and Facebook prompt dialogs, the face frame, the camera
 * permission panel, and the main menu filled by MainMenu. Component fields are set to the objects
 * made just before them, so a lookup or assignment must follow the object it needs. The sign-in,
 * leaderboard and ad components go on the canvas last, in the order the existing comment gives.
 */
using Assets.FFL.Scripts;
using Assets.OBVOVAN.Scripts.Core;
using FaceTrackerExample;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// The menu canvas: logo, disclaimer and tutorial, the sign-in dialogs, the camera frame and
    /// the main menu with its panels.
    /// </summary>
    private static void MenuScene()
    {
        Kept();
        var canvas = Node(null, "Canvas").transform;

        MakeImage(canvas, "Background/BigLogo").sprite = Art("BigLogo");

        var disclaimer = Node(canvas, "Disclaimer", false);
        MakeText(disclaimer.transform, "Disclaimer", "Fights are streamed live to your opponent.");
        MakeButton(disclaimer.transform, "Button/Button");
        MakeImage(disclaimer.transform, "Logo").sprite = Art("Logo");
        // The tutorial is nested inside the disclaimer node, with an image and three buttons.
        var tutorial = Node(disclaimer.transform, "Tutorial", false).transform;
        MakeImage(tutorial, "Image");
        MakeButton(tutorial, "NextButton");
        MakeButton(tutorial, "FacebookButton");
        MakeButton(tutorial, "WithoutFacebookButton");
        tutorial.gameObject.AddComponent<Tutorial>();
        // DontShowAgain gets the disclaimer and tutorial here, and the main menu only after
        // MainMenu builds it below.
        var dontShowAgain = disclaimer.AddComponent<DontShowAgain>();
        dontShowAgain.disclaimer = disclaimer;
        dontShowAgain.tutor = tutorial.gameObject;

        MakeImage(canvas, "ShadePanel", false);
        var anonymous = Node(canvas, "AnonymousDialog", false).transform;
        MakeButton(anonymous, "RegisterButton");
        Node(anonymous, "NameField").AddComponent<InputField>();
        MakeText(anonymous, "ErrorText", "Please choose another name", false);
        var pleaseUseFacebook = Node(canvas, "PleaseUseFacebook", false).transform;
        MakeText(pleaseUseFacebook, "Text", "Please sign in with Facebook to fight your friends");
        MakeButton(pleaseUseFacebook, "FacebookButton");
        MakeButton(pleaseUseFacebook, "AnonymousButton");

        var faceFrame = MakeImage(canvas, "FaceFrame");
        var faceOnMenu = faceFrame.gameObject.AddComponent<FaceOnMenu>();
        faceOnMenu.image = faceFrame;
        // One material is shared: FaceOnMenu keeps it and the frame image draws with it, so what
        // FaceOnMenu sets on it shows in the frame.
        faceOnMenu.faceMenuMaterial = new Material(Shader.Find("Unlit/Texture"));
        faceFrame.material = faceOnMenu.faceMenuMaterial;
        faceOnMenu.panelFade = MakeImage(faceFrame.transform, "PanelFade").gameObject;

        var cameraPermission = Node(canvas, "CameraPermission");
        MakeText(cameraPermission.transform, "InstructionText", "Put your face in the frame");
        MakeButton(cameraPermission.transform, "CameraPermissionPanel/SettingsButton");
        // The permission panel and its settings button are built and then hidden; the instruction
        // text stays visible.
        cameraPermission.transform.Find("CameraPermissionPanel").gameObject.SetActive(false);
        cameraPermission.AddComponent<FindFaceOnMenu>();
        cameraPermission.AddComponent<CameraPermissionChecker>();

        MainMenu(Node(canvas, "MainMenu", false).transform);
        // This lookup needs MainMenu above to have made the MainMenu node under the canvas.
        dontShowAgain.mainMenu = canvas.Find("MainMenu").gameObject;

        // Disclaimer wakes before FacebookLogin, whose FB.Init calls Disclaimer.ShowDisclaimer.
        canvas.gameObject.AddComponent<Disclaimer>();
        canvas.gameObject.AddComponent<FacebookLogin>();
        canvas.gameObject.AddComponent<AnonymousRegistration>();
        canvas.gameObject.AddComponent<PlayfabLogin>();
        canvas.gameObject.AddComponent<PlayfabLeaderBoard>();
        canvas.gameObject.AddComponent<LoginRegister>();
        canvas.gameObject.AddComponent<Ads>();
    }

    /// <summary>
    /// Fills the main menu with the pre-fight panel and its two toggles, the leaderboard, friend
    /// list, profile, connecting screen, trophy case, tutorial, fight record, confirm panel,
    /// waiting screen and score panel. Then it builds the tournament shelves and adds the
    /// components that tie these together.
    /// </summary>
    private static void MainMenu(Transform menu)
    {
        var preFight = Node(menu, "PreFight", false).transform;
        MakeButton(preFight, "LeaderBoardButton");
        MakeButton(preFight, "Blue/Button");
        MakeButton(preFight, "ProfileButton");
        var random = Node(preFight, "Random").AddComponent<Toggle>();
        // Random starts switched on.
        random.isOn = true;
        var friend = Node(preFight, "Friend").AddComponent<Toggle>();
        var choose = MakeButton(preFight, "ChooseButton");
        var fight = MakeButton(preFight, "FightButton");

        var leaderboard = Node(menu, "Leaderboard", false).transform;
        MakeButton(leaderboard, "Back");
        Node(leaderboard, "GlobalScrollView/Viewport/Content");
        Node(leaderboard, "FriendScrollView/Viewport/Content");
        // The friend scroll view is built and then hidden, leaving the global one shown.
        leaderboard.Find("FriendScrollView").gameObject.SetActive(false);
        MakeButton(leaderboard, "FriendButton");
        MakeButton(leaderboard, "GlobalButton", false);
        MakeText(leaderboard, "GlobalLeaderBoardText", "Global Leaderboard");
        MakeText(leaderboard, "FriendLeaderBoardText", "Friends Leaderboard", false);

        var friendList = Node(menu, "FriendList", false);
        Node(friendList.transform, "ScrollView/Viewport/Content");
        MakeButton(friendList.transform, "InviteButton");
        friendList.AddComponent<FriendList>();

        var profile = Node(menu, "Profile", false).transform;
        MakeButton(profile, "Back");
        MakeButton(profile, "TutorialButton");
        MakeButton(profile, "TrophyCase/Button");

        var connecting = Node(menu, "Connecting", false);
        MakeButton(connecting.transform, "Back");
        // These paths run from the menu through Connecting, so the texts land under the connecting
        // screen made just above.
        MakeText(menu, "Connecting/Blue/Image/Text", "Connecting...");
        MakeText(menu, "Connecting/FindingOpponent", "");
        // The connecting screen's loader gets a spinner and a time text.
        var loading = connecting.AddComponent<LoadingAnimator>();
        loading.loader = (RectTransform)MakeImage(connecting.transform, "Spinner").transform;
        loading.timeCaption = MakeText(connecting.transform, "Time", "");

        var trophyCase = Node(menu, "TrophyCase", false).transform;
        MakeButton(trophyCase, "Back");
        Node(trophyCase, "ScrollView/Viewport/Content");
        // The ScrollRect goes on the ScrollView made by the path above, and a new Scrollbar node
        // under it becomes its vertical scrollbar.
        trophyCase.Find("ScrollView").gameObject.AddComponent<ScrollRect>().verticalScrollbar = Node(trophyCase, "ScrollView/Scrollbar").AddComponent<Scrollbar>();

        var menuTutorial = MakeButton(menu, "Tutorial", false).transform;
        MakeButton(menuTutorial, "NextButton");

        Node(menu, "FightRecord/Table/ScrollView/Viewport/Content");

        var confirm = Node(menu, "ConfirmFightPanel", false).transform;
        // Both sides of the versus panel get a name text and an avatar image under a mask.
        foreach (var side in new[] { "AvatarLeft", "AvatarRight" })
        {
            MakeText(confirm, "Panel/Versus/" + side + "/Name", "");
            MakeImage(confirm, "Panel/Versus/" + side + "/Mask/" + side).sprite = Art("Avatar");
        }
        MakeButton(confirm, "Panel/Cancel");
        MakeButton(confirm, "Panel/Confirm");

        var waiting = Node(menu, "WaitingForFriend", false);
        MakeText(waiting.transform, "Text", "Connecting to your friend...");
        MakeText(waiting.transform, "WaitingText", "Waiting for your friend to join", false);
        waiting.AddComponent<WaitingForFriendScreen>();

        var score = MakeImage(menu, "PanelGameScore", false).transform;
        // Versus gets its two images and four texts, all under PanelGameScore/Versus.
        var versus = Node(score, "Versus").AddComponent<Versus>();
        versus.me = MakeImage(score, "Versus/Me");
        versus.opponent = MakeImage(score, "Versus/Opponent");
        versus.myName = MakeText(score, "Versus/MyName", "");
        versus.opponentsName = MakeText(score, "Versus/OpponentsName", "");
        versus.myPoints = MakeText(score, "Versus/MyPoints", "");
        versus.opponentsPoints = MakeText(score, "Versus/OpponentsPoints", "");

        // The tournament shelves stand on the main menu; their gloves start dark before the
        // pre-fight menu, which lights them, appears.
        var tournament = preFight.gameObject.AddComponent<TournamentController>();
        tournament.shelves = (RectTransform)Node(menu, "Tournament/Shelves").transform;
        tournament.belt1 = (RectTransform)Node(menu, "Tournament/Shelves/Belt1").transform;
        tournament.belt2 = (RectTransform)Node(menu, "Tournament/Shelves/Belt2").transform;
        tournament.Belt1Grey = MakeImage(menu, "Tournament/Shelves/Belt1/Grey").gameObject;
        tournament.Belt1Gold = MakeImage(menu, "Tournament/Shelves/Belt1/Gold", false).gameObject;
        tournament.Belt2Grey = MakeImage(menu, "Tournament/Shelves/Belt2/Grey").gameObject;
        tournament.Belt2Gold = MakeImage(menu, "Tournament/Shelves/Belt2/Gold", false).gameObject;
        // Ten costs for Glove1 to Glove10 in order, and the glove count follows the array: Glove3
        // costs 2 and Glove10 costs 5.
        var costs = new[] { 1, 1, 2, 2, 2, 3, 3, 4, 5, 5 };
        tournament.gloves = new Glove[costs.Length];
        for (int i = 0; i < costs.Length; i++)
        {
            var glove = MakeImage(menu, "Tournament/Shelves/Glove" + (i + 1)).gameObject.AddComponent<Glove>();
            glove.cost = costs[i];
            // Each glove's image is a child named Image under the glove.
            glove.im = MakeImage(glove.transform, "Image");
            tournament.gloves[i] = glove;
        }

        // The chooser gets the Friend toggle both as a Toggle and as its GameObject; the choose
        // button calls Choose and the fight button calls ActConnecting.
        var chooser = preFight.gameObject.AddComponent<ChooseOpponentsType>();
        chooser.Random = random;
        chooser.Friend = friend;
        chooser.Friends = friendList;
        chooser.Connecting = connecting;
        chooser.PreFight = preFight.gameObject;
        chooser.friend = friend.gameObject;
        choose.onClick.AddListener(chooser.Choose);
        fight.onClick.AddListener(chooser.ActConnecting);

        var finalFightMenu = menu.gameObject.AddComponent<FinalFightMenu>();
        // The final fight menu takes its result text, buttons and forfeit text from the score
        // panel.
        finalFightMenu.winOrlooseText = MakeText(score, "WinOrLoose", "");
        finalFightMenu.versus = versus;
        finalFightMenu.buttonShare = MakeButton(score, "Share");
        finalFightMenu.CloseButton = MakeButton(score, "Close");
        finalFightMenu.ForfeitText = MakeText(score, "ForfeitText", "Your opponent left the fight", false);

        menu.gameObject.AddComponent<MainMenuButtons>();
        // TrophyCase scrolls at speed 3.
        menu.gameObject.AddComponent<TrophyCase>().ScrollSpeed = 3f;
        menu.gameObject.AddComponent<MenuTutorial>();
        menu.gameObject.AddComponent<LeaderBoard>();
        menu.gameObject.AddComponent<FightRecordList>();
        menu.gameObject.AddComponent<FightFriendDialog>();
        menu.gameObject.AddComponent<InviteFacebookFriend>();
        menu.gameObject.AddComponent<RandomOpponentConnectingScreen>();
    }
}
