/*
 * Drives the Menu and Start scenes through Game.Start and Game.Run command scripts (wait, click,
 * type, show), then checks the shown text, the scene objects found by path and the PlayFab data
 * behind them. Each Game.Start resets every setting not passed and replaces
 * PlayfabManager.Instance, so a test builds its other players with Player on a shared store file
 * first and starts its own run last. Player histories, leaderboards and fight records are set up
 * through that shared PLAYFAB_STORE file. Every test ends by asserting Engine.Errors is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.FFL.Scripts;
using GoogleMobileAds.Api;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Keeps its trailing slash so button names can be appended; show commands strip it with
    /// TrimEnd('/') to name the tutorial object itself.
    /// </summary>
    private const string Tutorial = "Canvas/Disclaimer/Tutorial/";

    /// <summary>
    /// Clicks the anonymous choice on the panel a cancelled Facebook sign-in leaves, then waits a
    /// tenth of a second.
    /// </summary>
    private const string Anonymous = "click Canvas/PleaseUseFacebook/AnonymousButton\nwait 0.1\n";

    /// <summary>
    /// Prefix for Host.Find paths under the main menu, shared by Shown and Rows.
    /// </summary>
    private const string Menu = "Canvas/MainMenu/";

    // The jobs

    [Fact]
    public void StartButtonLoadsTheMenuAndKeptObjectsStayOneEach()
    {
        // No settings are passed, so each one is cleared and PlayFab gets a fresh temp store.
        Game.Start("Start");

        // A show with no path returns the text of the whole scene, which is searched for the
        // disclaimer text and the audio object's clip.
        var shown = Game.Run("wait 0.1\nclick Start/Start\nwait 0.1\nshow");
        Assert.Contains("Disclaimer \"Fights are streamed", shown);
        Assert.Contains("GlobalAudio (plays MenuLoop)", shown);
        // Going Menu, Start, Menu and back lets each kept root be checked for copies made by a
        // reload; each load is followed by a wait so it takes effect before the next.
        foreach (var scene in new[] { "Menu", "Start", "Menu" })
        {
            SceneManager.LoadScene(scene);
            Game.Run("wait 0.1");
        }
        var roots = Engine.Roots().Select(r => r.name).ToList();
        foreach (var kept in new[] { "WebCamera", "GlobalAudio", "PhotonVideoStreamer" })
        {
            // Assert.Single with a value fails unless that name occurs exactly once among the root
            // names.
            Assert.Single(roots, kept);
        }
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void DisclaimerOpensTheTutorialWhichTheNextRunOpensAtOnce()
    {
        // The same prefs file is handed to both runs, so what the first run saves there is what
        // the second run reads.
        var prefs = Game.TempFile();
        Game.Start("Menu", "PLAYERPREFS=" + prefs);

        var shown = Game.Run("wait 0.1\nshow Canvas");
        Assert.DoesNotContain("BigLogo", shown);
        Assert.Contains("Disclaimer \"Fights are streamed", shown);
        shown = Game.Run("click Canvas/Disclaimer/Button/Button\nwait 0.1\nshow Canvas/Disclaimer");
        Assert.DoesNotContain("Fights are streamed", shown);
        Assert.DoesNotContain("Logo", shown);
        Assert.Contains("Image <tut1>", shown);
        // TrimEnd turns the tutorial prefix into "Canvas/Disclaimer/Tutorial" for the show
        // command.
        Assert.Contains("Image <tut2>", Game.Run("click " + Tutorial + "NextButton\nwait 0.1\nshow " + Tutorial.TrimEnd('/')));
        // The third page is the last: it must carry the Facebook button and neither Next nor the
        // button for going on without Facebook.
        shown = Game.Run("click " + Tutorial + "NextButton\nwait 0.1\nshow " + Tutorial.TrimEnd('/'));
        Assert.Contains("Image <tut3>", shown);
        Assert.Contains("FacebookButton", shown);
        Assert.DoesNotContain("NextButton", shown);
        Assert.DoesNotContain("WithoutFacebookButton", shown);

        // Only the prefs file carries over; with it the second run skips the disclaimer and opens
        // the tutorial at its first page.
        Game.Start("Menu", "PLAYERPREFS=" + prefs);
        shown = Game.Run("wait 0.1\nshow Canvas/Disclaimer");
        Assert.DoesNotContain("Fights are streamed", shown);
        Assert.Contains("Image <tut1>", shown);
        Assert.Contains("NextButton", shown);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FacebookButtonSignsInToPlayFabAndOpensTheMainMenu()
    {
        // FB_USER is id:name, so Facebook id "7" and name "Ann" are what the user data checks
        // below expect.
        Game.Start("Menu", "FB_USER=7:Ann");

        // Game.SignIn clicks through the disclaimer, both Next buttons and the Facebook button.
        var shown = Game.Run(Game.SignIn + "show Canvas");
        Assert.Contains("  MainMenu", shown);
        Assert.DoesNotContain("Disclaimer", shown);
        Assert.DoesNotContain("PleaseUseFacebook", shown);
        Assert.Equal("Ann", Name(PlayfabManager.Instance.PlayfabId));
        // Every entry of the stored user data, not only the two named ones, must have Public
        // permission.
        PlayFabClientAPI.GetUserData(new GetUserDataRequest { PlayFabId = PlayfabManager.Instance.PlayfabId }, result =>
        {
            Assert.Equal("7", result.Data["facebookId"].Value);
            Assert.Equal("Ann", result.Data["playerName"].Value);
            Assert.All(result.Data.Values, d => Assert.Equal(UserDataPermission.Public, d.Permission));
        }, error => Assert.Fail(error.ErrorMessage));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void CancelledFacebookSignInLeadsToAnonymousSignInByDevice()
    {
        // Bob is made first on the shared store because making him runs a full Game.Start, which
        // the test's own start below would otherwise be replaced by.
        var store = Game.TempFile();
        var bob = Player(store, "2:Bob");
        // A Facebook player has named himself on this device before.
        var prefs = Game.TempFile();
        File.WriteAllText(prefs, "{ \"IsPlayerNameSet\": 1 }");
        // FB_USER=none makes the Facebook sign-in fail, which must bring up the PleaseUseFacebook
        // panel instead of the menu.
        Game.Start("Menu", "PLAYFAB_STORE=" + store, "FB_USER=none", "DEVICE_ID=phone", "PLAYERPREFS=" + prefs);

        var shown = Game.Run(Game.SignIn + "show Canvas");
        Assert.Contains("PleaseUseFacebook", shown);
        Assert.DoesNotContain("MainMenu", shown);
        shown = Game.Run(Anonymous + "show Canvas");
        Assert.DoesNotContain("PleaseUseFacebook", shown);
        // The name dialog still opens even though the prefs file says a name was set.
        Assert.Contains("AnonymousDialog", shown);
        shown = Game.Run("type Canvas/AnonymousDialog/NameField Robert\nclick Canvas/AnonymousDialog/RegisterButton\nwait 0.1\nshow Canvas");
        Assert.Contains("MainMenu", shown);
        Assert.DoesNotContain("AnonymousDialog", shown);
        Assert.DoesNotContain("ShadePanel", shown);
        var id = PlayfabManager.Instance.PlayfabId;
        Assert.Equal("Robert", Name(id));
        Assert.Equal("Robert", PlayfabManager.Instance.PlayerName);
        // Setting Bob as the opponent and reporting a 3 to 1 win gives the second run a fight
        // record row to find.
        PlayfabManager.Instance.OpponentPlafabId = bob;
        PlayfabManager.Instance.ReportFightResult(FightResult.Win, 3, 1);

        // The same device again: no name dialog, its account kept, its own row found.
        Game.Start("Menu", "PLAYFAB_STORE=" + store, "FB_USER=none", "DEVICE_ID=phone");
        // Sign-in and the anonymous click run in one script, as the same device id must now reach
        // the menu without the name dialog.
        shown = Game.Run(Game.SignIn + Anonymous + "show Canvas");
        Assert.Contains("MainMenu", shown);
        Assert.DoesNotContain("AnonymousDialog", shown);
        Assert.Equal(id, PlayfabManager.Instance.PlayfabId);
        // The own row is expected as the first child of the global leaderboard content.
        var own = Host.Find(Menu + "Leaderboard/GlobalScrollView/Viewport/Content").transform.GetChild(0).Find("Name").GetComponent<Text>();
        Assert.Equal("Robert", own.text);
        Assert.True(own.color.Equals(Color.red));
        // Rows joins the row's texts, so "Robert 3 Bob 1" is own name, own points, opponent's
        // name, opponent's points.
        Assert.Equal(new[] { "Robert 3 Bob 1" }, Rows("FightRecord/Table/ScrollView"));
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Bob has three letters and is refused, Bobb has four and is taken; Glasshouse is long enough
    /// yet refused, so length alone does not decide.
    /// </summary>
    [Theory]
    [InlineData("Bob", false)]
    [InlineData("Bobb", true)]
    [InlineData("Glasshouse", false)]
    public void NameDialogTakesNamesOfFourLettersOrMoreWithoutRudeWords(string name, bool taken)
    {
        Game.Start("Menu", "FB_USER=none");

        // {0} takes the name under test; the same template is used again for the second try.
        var type = "type Canvas/AnonymousDialog/NameField {0}\nclick Canvas/AnonymousDialog/RegisterButton\nwait 0.1\nshow Canvas";
        var shown = Game.Run(Game.SignIn + Anonymous + string.Format(type, name));
        Assert.Equal(taken, shown.Contains("MainMenu"));
        // A refused name leaves the field empty, shown as [], beside the error text.
        Assert.Equal(!taken, shown.Contains("NameField []"));
        Assert.Equal(!taken, shown.Contains("ErrorText \"Please choose another name\""));
        // A refused name must leave no player name stored, so Name is expected to give null.
        Assert.Equal(taken ? name : null, Name(PlayfabManager.Instance.PlayfabId));
        if (!taken)
        {
            // The dialog stays for another try.
            Assert.Contains("MainMenu", Game.Run(string.Format(type, "Robert")));
            Assert.Equal("Robert", Name(PlayfabManager.Instance.PlayfabId));
        }
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MainMenuButtonsOpenAndCloseTheirPanels()
    {
        // A server setting is given so the Fight button has somewhere to connect; the test expects
        // one disconnect when Connecting is closed.
        Game.Start("Menu", "PHOTON_SERVER=127.0.0.1:1");
        var disconnects = 0;
        var ads = 0;
        Action<object, GameEventArgs> disconnected = (sender, args) => disconnects++;
        EventHandler<EventArgs> opened = (sender, args) => ads++;
        // The counters are subscribed before sign-in and removed in the finally block, so the
        // handlers do not stay on these shared instances when an assertion throws.
        GameEventManager.Instance.Subscribe(GameEventType.Disconnect, disconnected);
        RewardBasedVideoAd.Instance.OnAdOpening += opened;
        try
        {
            Game.Run(Game.SignIn);
            // PreFight is still hidden right after sign-in and appears only after a further
            // second.
            Assert.False(Shown("PreFight"));
            Game.Run("wait 1");
            Assert.True(Shown("PreFight"));

            // Each tuple is the opening button, the panel it shows and the Back button that must
            // hide it.
            foreach (var (button, panel, back) in new[] { ("PreFight/LeaderBoardButton", "Leaderboard", "Leaderboard/Back"), ("PreFight/ProfileButton", "Profile", "Profile/Back") })
            {
                Game.Run("click " + Menu + button + "\nwait 0.1");
                Assert.True(Shown(panel));
                Game.Run("click " + Menu + back + "\nwait 0.1");
                Assert.False(Shown(panel));
            }
            Game.Run("click " + Menu + "PreFight/Blue/Button\nwait 0.1");
            Assert.True(Shown("FriendList"));

            Game.Run("click " + Menu + "PreFight/FightButton\nwait 0.1");
            Assert.True(Shown("Connecting"));
            Game.Run("click " + Menu + "Connecting/Back\nwait 0.1");
            Assert.False(Shown("Connecting"));
            // Closing Connecting must raise exactly one Disconnect event.
            Assert.Equal(1, disconnects);

            Game.Run("click " + Menu + "PreFight/ProfileButton\nwait 0.1\nclick " + Menu + "Profile/TrophyCase/Button\nwait 0.1");
            Assert.True(Shown("TrophyCase"));
            // Opening the trophy case starts no ad; closing it with Back starts one, which the
            // count of 1 below checks.
            Assert.Equal(0, ads);
            Game.Run("click " + Menu + "TrophyCase/Back\nwait 0.1");
            Assert.False(Shown("TrophyCase"));
            Assert.Equal(1, ads);

            // The menu tutorial: three slides, the last without Next, closed by a tap on it.
            var sprites = new List<string>();
            Game.Run("click " + Menu + "Profile/TutorialButton\nwait 0.1");
            for (int i = 0; i < 3; i++)
            {
                sprites.Add(Host.Find(Menu + "Tutorial").GetComponent<Image>().sprite.name);
                Assert.Equal(i < 2, Shown("Tutorial/NextButton"));
                // The first two slides are left with Next, the last by clicking the Tutorial
                // object itself.
                Game.Run("click " + Menu + (i < 2 ? "Tutorial/NextButton" : "Tutorial") + "\nwait 0.1");
            }
            // The third slide uses tut4, unlike the disclaimer tutorial's tut3.
            Assert.Equal(new[] { "tut1", "tut2", "tut4" }, sprites);
            Assert.False(Shown("Tutorial"));
            // Reopening the tutorial starts over at tut1 with Next shown.
            Game.Run("click " + Menu + "Profile/TutorialButton\nwait 0.1");
            Assert.Equal("tut1", Host.Find(Menu + "Tutorial").GetComponent<Image>().sprite.name);
            Assert.True(Shown("Tutorial/NextButton"));
        }
        finally
        {
            GameEventManager.Instance.Unsubscribe(GameEventType.Disconnect, disconnected);
            RewardBasedVideoAd.Instance.OnAdOpening -= opened;
        }
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void LeaderboardsRankByWinsWithTheOwnRowRed()
    {
        var store = Game.TempFile();
        // Wins and losses per player: Cid 5–2, Bob 3–1, Ann 2–2, Dee 1–4, so by wins the global
        // order is Cid, Bob, Ann, Dee.
        Player(store, "2:Bob", 3, 1);
        Player(store, "3:Cid", 5, 2);
        Player(store, "4:Dee", 1, 4);
        Player(store, "1:Ann", 2, 2);
        // Ann's friends are Bob and Dee; the friend board below lists them with Ann and leaves Cid
        // out.
        Game.Start("Menu", "PLAYFAB_STORE=" + store, "FB_USER=1:Ann", "FB_FRIENDS=2:Bob,4:Dee");

        Game.Run(Game.SignIn + "wait 1\nclick " + Menu + "PreFight/LeaderBoardButton\nwait 0.1");
        Assert.Equal(new[] { "# 1 Cid 5 2", "# 2 Bob 3 1", "# 3 Ann 2 2", "# 4 Dee 1 4" }, Rows("Leaderboard/GlobalScrollView"));
        Assert.Equal(new[] { "# 1 Bob 3 1", "# 2 Ann 2 2", "# 3 Dee 1 4" }, Rows("Leaderboard/FriendScrollView"));
        foreach (var list in new[] { "GlobalScrollView", "FriendScrollView" })
        {
            var rows = Host.Find(Menu + "Leaderboard/" + list + "/Viewport/Content").transform;
            for (int i = 0; i < rows.childCount; i++)
            {
                var texts = rows.GetChild(i).GetComponentsInChildren<Text>();
                // texts[1] is the name, so in Ann's row every text must be red and in every other
                // row none.
                Assert.All(texts, t => Assert.Equal(texts[1].text == "Ann", t.color.Equals(Color.red)));
            }
        }
        // The show output gives colours as RGBA hex, so #FF0000FF is red.
        Assert.Contains("Name \"Ann\" #FF0000FF", Game.Run("show " + Menu + "Leaderboard/GlobalScrollView"));

        var shown = Game.Run("show " + Menu + "Leaderboard");
        Assert.Contains("GlobalLeaderBoardText", shown);
        Assert.DoesNotContain("FriendScrollView", shown);
        // The Friend button swaps the lists and the titles, and itself gives way to a Global
        // button.
        shown = Game.Run("click " + Menu + "Leaderboard/FriendButton\nwait 0.1\nshow " + Menu + "Leaderboard");
        Assert.Contains("FriendScrollView", shown);
        Assert.Contains("FriendLeaderBoardText", shown);
        Assert.Contains("GlobalButton", shown);
        Assert.DoesNotContain("GlobalScrollView", shown);
        Assert.DoesNotContain("GlobalLeaderBoardText", shown);
        Assert.DoesNotContain("FriendButton", shown);
        shown = Game.Run("click " + Menu + "Leaderboard/GlobalButton\nwait 0.1\nshow " + Menu + "Leaderboard");
        Assert.Contains("GlobalScrollView", shown);
        Assert.Contains("FriendButton", shown);
        Assert.DoesNotContain("FriendScrollView", shown);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FightRecordsShowARowPerFightWithTheOpponentsName()
    {
        var store = Game.TempFile();
        var bob = Player(store, "2:Bob");
        var cid = Player(store, "3:Cid");
        // Ann is made last, so her run's PlayfabManager.Instance is the one the results below are
        // reported on.
        Player(store, "1:Ann");
        foreach (var (opponent, facebookId, result, won, lost) in new[] { (bob, "2", FightResult.Win, 3, 1), (cid, "3", FightResult.Lose, 0, 3) })
        {
            PlayfabManager.Instance.OpponentPlafabId = opponent;
            PlayfabManager.Instance.OpponentFacebookId = facebookId;
            PlayfabManager.Instance.ReportFightResult(result, won, lost);
        }
        Game.Start("Menu", "PLAYFAB_STORE=" + store, "FB_USER=1:Ann");

        Game.Run(Game.SignIn);
        var rows = Host.Find(Menu + "FightRecord/Table/ScrollView/Viewport/Content").transform;
        Assert.Equal(2, rows.childCount);
        var expected = new[] { "Ann 3 Bob 1", "Ann 0 Cid 3" };
        for (int i = 0; i < rows.childCount; i++)
        {
            var row = rows.GetChild(i);
            Assert.Equal(expected[i], string.Join(" ", row.GetComponentsInChildren<Text>().Select(t => t.text)));
            foreach (var side in new[] { "AvatarLeft", "AvatarRight" })
            {
                // Both avatars must carry a 128-pixel-wide picture.
                Assert.Equal(128, row.Find(side + "/Mask/" + side).GetComponent<Image>().sprite.texture.width);
            }
        }
        Assert.Empty(Engine.Errors);
    }

    [Theory]
    [InlineData(0, new[] { 0 }, 0)]
    [InlineData(9, new[] { 9 }, 6)]
    [InlineData(10, new[] { 10 }, 6)]
    [InlineData(20, new[] { 10, 10 }, 9)]
    [InlineData(23, new[] { 3, 10, 10 }, 9)]
    public void TrophyCaseAndTournamentShowTheWins(int wins, int[] cases, int litGloves)
    {
        var store = Game.TempFile();
        Player(store, "1:Ann", wins);
        Game.Start("Menu", "PLAYFAB_STORE=" + store, "FB_USER=1:Ann");

        Game.Run(Game.SignIn + "wait 1\nclick " + Menu + "PreFight/ProfileButton\nwait 0.1\nclick " + Menu + "Profile/TrophyCase/Button");
        var scrollbar = Host.Find(Menu + "TrophyCase/ScrollView/Scrollbar").GetComponent<Scrollbar>();
        // The scroll starts near the beginning and, after the 1.5-second wait below, must have
        // reached the end.
        Assert.True(scrollbar.value < 0.2f);
        var content = Host.Find(Menu + "TrophyCase/ScrollView/Viewport/Content").transform;
        Assert.Equal(cases.Length, content.childCount);
        for (int i = 0; i < cases.Length; i++)
        {
            // Newest case first; case n holds levels 4n-3 to 4n.
            var trophyCase = content.GetChild(i);
            // i counts from the newest case, so with three cases number is 3, 2, 1; 2 - number % 2
            // names them TrophyCase1, TrophyCase2, TrophyCase1.
            var number = cases.Length - i;
            Assert.StartsWith("TrophyCase" + (2 - number % 2), trophyCase.name);
            var gloves = trophyCase.GetComponentsInChildren<Image>().Where(g => g.name.StartsWith("Glove")).ToList();
            // Black marks an unlit glove; a case lights no more gloves than it has, however many
            // wins it is given.
            Assert.Equal(Math.Min(cases[i], gloves.Count), gloves.Count(g => !g.color.Equals(Color.black)));
            Assert.All(gloves.Take(cases[i]), g => Assert.NotEqual(Color.black, g.color));
            Assert.Equal(cases[i] == TrophyCase.TrophiesPerCase, trophyCase.Find("BeltGold").gameObject.activeSelf);
            Assert.Equal(cases[i] != TrophyCase.TrophiesPerCase, trophyCase.Find("BeltGrey").gameObject.activeSelf);
            if (cases[i] == TrophyCase.TrophiesPerCase)
            {
                Assert.Matches("^Belt([1-9]|10)$", trophyCase.Find("BeltGold").GetComponent<Image>().sprite.name);
            }
            for (int level = 1; level <= 4; level++)
            {
                // For case 3, level 1 reads "Level 9", since 4 * (3 - 1) + 1 = 9.
                Assert.Equal("Level " + (4 * (number - 1) + level), trophyCase.Find("Level" + level + "/Text").GetComponent<Text>().text);
            }
        }
        // Glove9 shows as black only while the newest case holds fewer than nine.
        Assert.Equal(cases[0] < 9, Game.Run("show " + Menu + "TrophyCase").Contains("Glove9 #000000FF"));
        Game.Run("wait 1.5");
        Assert.True(scrollbar.value >= 1f);

        var shelves = Host.Find(Menu + "Tournament/Shelves").GetComponentsInChildren<Glove>();
        // The first litGloves shelf gloves are white and the rest are not: 0 wins lights none, 9
        // or 10 light six, 20 or 23 light nine.
        Assert.Equal(Enumerable.Range(0, shelves.Length).Select(i => i < litGloves), shelves.Select(g => g.im.color.Equals(Color.white)));
        // Splitting on the dark grey colour string and subtracting one counts its occurrences,
        // which must equal the unlit gloves.
        Assert.Equal(shelves.Length - litGloves, Game.Run("show " + Menu + "Tournament").Split("Image #1A1A1AFF").Length - 1);
        // The first belt turns gold only above nine wins, so 10 wins already shows it.
        Assert.Equal(wins > 9, Shown("Tournament/Shelves/Belt1/Gold"));
        Assert.Equal(wins <= 9, Shown("Tournament/Shelves/Belt1/Grey"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FriendListChallengesAFriendInTheirOwnRoomAndInvitesOthers()
    {
        var store = Game.TempFile();
        Player(store, "2:Bob");
        // The relay's port is read after Start rather than fixed, and the game is pointed at it.
        var relay = new PhotonServer.Relay(0);
        relay.Start();
        try
        {
            Game.Start("Menu", "PLAYFAB_STORE=" + store, "FB_USER=1:Ann", "FB_FRIENDS=2:Bob,3:Cid", "PHOTON_SERVER=127.0.0.1:" + relay.Port);
            Game.Run(Game.SignIn + "wait 1\nclick " + Menu + "PreFight/Blue/Button\nwait 0.1");

            var rows = Host.Find(Menu + "FriendList/ScrollView/Viewport/Content").transform;
            // Cid is a friend but no Player run made him an account, and only Bob is listed.
            Assert.Equal(1, rows.childCount);
            Assert.Equal("Bob", rows.GetChild(0).Find("Name").GetComponent<Text>().text);
            Assert.Equal(128, rows.GetChild(0).Find("Avatar").GetComponent<Image>().sprite.texture.width);

            // The click command uses the row's generated object name, so it is built from the
            // scene and reused for both tries.
            var row = "click " + Menu + "FriendList/ScrollView/Viewport/Content/" + rows.GetChild(0).name + "\nwait 0.1\n";
            Game.Run(row);
            Assert.True(Shown("ConfirmFightPanel"));
            Assert.Equal("Ann", Host.Find(Menu + "ConfirmFightPanel/Panel/Versus/AvatarLeft/Name").GetComponent<Text>().text);
            Assert.Equal("Bob", Host.Find(Menu + "ConfirmFightPanel/Panel/Versus/AvatarRight/Name").GetComponent<Text>().text);
            Assert.Equal(128, Host.Find(Menu + "ConfirmFightPanel/Panel/Versus/AvatarRight/Mask/AvatarRight").GetComponent<Image>().sprite.texture.width);
            Game.Run("click " + Menu + "ConfirmFightPanel/Panel/Cancel\nwait 0.1");
            Assert.False(Shown("ConfirmFightPanel"));
            // Cancel must close the panel without starting the wait for the friend.
            Assert.False(Shown("WaitingForFriend"));

            Assert.Contains("Come fight me", Game.Run("click " + Menu + "FriendList/InviteButton"));

            Game.Run(row + "click " + Menu + "ConfirmFightPanel/Panel/Confirm\nwait 0.1");
            Assert.False(Shown("ConfirmFightPanel"));
            Assert.True(Shown("WaitingForFriend"));
            // Game.Until runs frames with short real sleeps, up to ten seconds, so the relay's
            // answer can arrive before the text shows.
            Assert.True(Game.Until(() => Shown("WaitingForFriend/WaitingText")));
        }
        finally
        {
            // Stopping in finally frees the relay even when an assertion throws.
            relay.Stop();
        }
        Assert.Empty(Engine.Errors);
    }

    [Theory]
    [InlineData(FightResult.Win, "YOU WIN!", "VictoryScreen")]
    [InlineData(FightResult.Lose, "YOU LOSE!", "DefeatScreen")]
    [InlineData(FightResult.Draw, "IT'S A DRAW!", "DrawScreen")]
    public void ResultScreenShowsTheLastFightThenTheTrophyCase(FightResult result, string text, string sprite)
    {
        var store = Game.TempFile();
        var bob = Player(store, "2:Bob");
        Game.Start("Menu", "PLAYFAB_STORE=" + store, "FB_USER=1:Ann");
        Game.Run(Game.SignIn);

        // As a fight leaves the session before the menu loads again.
        PlayfabManager.Instance.OpponentPlafabId = bob;
        PlayfabManager.Instance.OpponentFacebookId = "2";
        PlayfabManager.Instance.LastRound = new RoundInfo(result, 2, 1, bob, PlayfabManager.Instance.PlayfabId);
        PlayfabManager.Instance.EnemyDidForfeit = true;
        PlayfabManager.Instance.ReportFightResult(result, 2, 1);
        SceneManager.LoadScene("Menu");
        // A reload in the same run opens the tutorial at once, so only Game.Tutorial is replayed,
        // not the disclaimer.
        Game.Run("wait 0.1\n" + Game.Tutorial);

        // The score panel appears only after the half-second wait.
        Assert.False(Shown("PanelGameScore"));
        var shown = Game.Run("wait 0.5\nshow " + Menu + "PanelGameScore");
        Assert.Contains("PanelGameScore <" + sprite + ">", shown);
        Assert.Contains("WinOrLoose \"" + text + "\"", shown);
        Assert.Contains("MyPoints \"2\"", shown);
        Assert.Contains("OpponentsPoints \"1\"", shown);
        Assert.Contains("MyName \"Ann\"", shown);
        Assert.Contains("OpponentsName \"Bob\"", shown);
        // EnemyDidForfeit is set for every case, yet the forfeit text must appear only on a win.
        Assert.Equal(result == FightResult.Win, shown.Contains("ForfeitText"));
        // Draw plays the same "Lose" sound as a loss.
        Assert.Equal(result == FightResult.Win ? "Win" : "Lose", Host.Find("GlobalAudio").GetComponent<AudioSource>().lastOneShot.name);
        Assert.Equal(128, Host.Find(Menu + "PanelGameScore/Versus/Opponent").GetComponent<Image>().sprite.texture.width);

        if (result == FightResult.Win)
        {
            // After a win, Share closes the panel and leaves the trophy case scrolled to its end;
            // Close after a loss or draw leaves it short of the end.
            Assert.Contains("Facebook Share good", Game.Run("click " + Menu + "PanelGameScore/Share\nwait 0.1"));
            Assert.Equal(1f, Host.Find(Menu + "TrophyCase/ScrollView/Scrollbar").GetComponent<Scrollbar>().value);
        }
        else
        {
            Game.Run("click " + Menu + "PanelGameScore/Close\nwait 0.1");
            Assert.True(Host.Find(Menu + "TrophyCase/ScrollView/Scrollbar").GetComponent<Scrollbar>().value < 1f);
        }
        Assert.False(Shown("PanelGameScore"));
        Assert.True(Shown("TrophyCase"));

        // The next time the menu opens, the forfeit notice is gone.
        SceneManager.LoadScene("Menu");
        // The forfeit flag is used once: the next load of the menu must not show the text again.
        Assert.DoesNotContain("ForfeitText", Game.Run("wait 0.1\n" + Game.Tutorial + "wait 0.5\nshow " + Menu + "PanelGameScore"));
        Assert.Empty(Engine.Errors);
    }

    // The helpers

    /// <summary>
    /// Another run of the game on the shared store: signs in with Facebook and counts won and lost
    /// fights; hands back the player's PlayFab id.
    /// </summary>
    private static string Player(string store, string facebookUser, int wins = 0, int losses = 0)
    {
        // A full Game.Start, so it resets the settings and replaces PlayfabManager.Instance; the
        // caller's own run must come after every Player call.
        Game.Start("Menu", "PLAYFAB_STORE=" + store, "FB_USER=" + facebookUser);
        Game.Run(Game.SignIn);
        for (int i = 0; i < wins; i++)
        {
            // Results are reported through PlayfabFightResults for the player just signed in.
            PlayfabFightResults.ReportWinGame();
        }
        for (int i = 0; i < losses; i++)
        {
            PlayfabFightResults.ReportLossGame();
        }
        // The id belongs to this run's player, for use as an opponent id later.
        return PlayfabManager.Instance.PlayfabId;
    }

    private static string Name(string playfabId)
    {
        string name = null;
        // name is returned right after the call, so it is set only when GetPlayerName runs its
        // callback before returning; otherwise the result is null.
        PlayfabManager.GetPlayerName(n => name = n, playfabId);
        return name;
    }

    /// <summary>Whether the object at the path under the main menu is on screen.</summary>
    private static bool Shown(string path)
    {
        // activeInHierarchy is false when the object or any parent is inactive, so a hidden panel
        // hides its children too.
        return Host.Find(Menu + path).activeInHierarchy;
    }

    /// <summary>The leaderboard rows of a list as their texts read.</summary>
    private static string[] Rows(string list)
    {
        // Each row becomes its Text components joined by spaces in child order, such as "# 1 Cid 5
        // 2".
        var content = Host.Find(Menu + list + "/Viewport/Content").transform;
        return Enumerable.Range(0, content.childCount)
            .Select(i => string.Join(" ", content.GetChild(i).GetComponentsInChildren<Text>().Select(t => t.text)))
            .ToArray();
    }
}
