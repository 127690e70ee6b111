/*
 * Builds the game's scenes and loadable assets in code for the host engine. Register gives Engine
 * a builder method for each scene name and passes PrefabsAndArt to Engine.Build. Each builder
 * makes objects through Node, which finds or creates a slash-separated path, and through the Make
 * helpers, which add a UI component at that path; it then fills the components' inspector fields.
 * PrefabsAndArt registers placeholder sprites, one-second clips and prefab hierarchies under
 * Resources paths. Some builders read those assets back with Resources.Load, so the assets have to
 * be registered before those builders run.
 */
using System.Collections.Generic;
using Assets.FFL.Scripts;
using Assets.OBVOVAN.Scripts.Audio;
using Assets.OBVOVAN.Scripts.Core;
using Assets.OBVOVAN.Scripts.TestMesh;
using Assets.VideoChat;
using FaceTrackerExample;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scenes, prefabs and art of the game, made in code as Unity would load them: objects,
/// names, components and inspector links. Art is blank placeholder art.
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// Program starts this scene when no scene name is given on the command line.
    /// </summary>
    public const string First = "Start";

    public static void Register()
    {
        Engine.RegisterScene(First, StartScene);
        Engine.RegisterScene("Menu", MenuScene);
        Engine.RegisterScene("BoxingScene", BoxingScene);
        Engine.RegisterScene("TestMesh", TestMeshScene);
        Engine.Build(PrefabsAndArt);
    }

    /// <summary>
    /// The object at PATH under parent (under the scene's roots when parent is null), made with its
    /// missing parents.
    /// A new object starts active or not as asked.
    /// </summary>
    public static GameObject Node(Transform parent, string path, bool active = true)
    {
        // Each segment is found by exact name or created, so repeated calls with the same path
        // return the same object. For example, "RoundIndications/Three" under the canvas first
        // finds or makes RoundIndications, then Three under it.
        foreach (var name in path.Split('/'))
        {
            // With no parent, the segment is matched against the scene roots, and only the first
            // root with that name is taken. Deeper segments use Transform.Find on the object
            // reached so far.
            var child = parent == null ? Engine.Roots().Find(root => root.name == name)?.transform : parent.Find(name);
            if (child == null)
            {
                var made = new GameObject(name);
                // Passing false keeps the new object's local position, rotation and scale as made
                // instead of preserving world values; a null parent leaves it a root.
                made.transform.SetParent(parent, false);
                child = made.transform;
            }
            parent = child;
        }
        // Only the final object is affected, and an existing object is deactivated too when active
        // is false; active true never reactivates an existing object.
        if (!active)
        {
            parent.gameObject.SetActive(false);
        }
        return parent.gameObject;
    }

    private static Button MakeButton(Transform parent, string path, bool active = true)
    {
        var made = Node(parent, path, active);
        made.AddComponent<Image>();
        return made.AddComponent<Button>();
    }

    private static Text MakeText(Transform parent, string path, string text, bool active = true)
    {
        var made = Node(parent, path, active).AddComponent<Text>();
        made.text = text;
        return made;
    }

    private static Image MakeImage(Transform parent, string path, bool active = true)
    {
        return Node(parent, path, active).AddComponent<Image>();
    }

    /// <summary>
    /// Every call makes a new 4x4 texture and sprite, so sprites sharing a name are still distinct
    /// objects; the pivot (0.5, 0.5) is the centre.
    /// </summary>
    public static Sprite Art(string name)
    {
        var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        var sprite = Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    private static AudioClip Clip(string name)
    {
        // 8000 samples at 8000 Hz on one channel gives a clip of exactly one second.
        return AudioClip.Create(name, 8000, 1, 8000, false);
    }

    /// <summary>
    /// The objects kept across scenes. Every scene has them, so a scene started on its own works;
    /// a later copy destroys itself, so each is a new object even where a kept one has its name.
    /// </summary>
    private static void Kept()
    {
        new GameObject("WebCamera").AddComponent<FFLWebCamera>();

        var audio = new GameObject("GlobalAudio");
        audio.AddComponent<AudioSource>();
        var global = audio.AddComponent<FFLGlobalAudio>();
        global.menuLoop = Clip("MenuLoop");
        global.fightLoop = Clip("FightLoop");
        global.fightOne = Clip("Fight");
        global.Round1 = Clip("Round1");
        global.Round2 = Clip("Round2");
        global.Round3 = Clip("Round3");
        global.EndRound = Clip("EndRound");
        global.FinalRound = Clip("FinalRound");
        global.winClip = Clip("Win");
        global.looseClip = Clip("Lose");
        // The three punch clips come from Audio/Punch1 to Audio/Punch3, which PrefabsAndArt
        // registers, so these loads depend on that registration.
        global.listPunch = new List<AudioClip>();
        for (int i = 1; i <= 3; i++)
        {
            global.listPunch.Add(Resources.Load<AudioClip>("Audio/Punch" + i));
        }

        new GameObject("PhotonVideoStreamer").AddComponent<PhotonVideoStreamer>();
    }

    private static void StartScene()
    {
        Kept();
        var start = Node(null, "Start");
        MakeButton(start.transform, "Start");
        var startGame = start.AddComponent<StartGame>();
        // The button made above is a child that is also named Start, under the root named Start,
        // so Node(null, "Start") still resolves to the root.
        startGame.BackGround = Node(start.transform, "BackGround");
    }

    /// <summary>
    /// Prefabs and art that the scripts load with Resources.Load.
    /// </summary>
    private static void PrefabsAndArt()
    {
        // The keys are Resources-style paths: tut1 to tut4, Belt1 to Belt10, then Bam1 to Bam3 and
        // Punch1 to Punch3 in the loop below.
        for (int i = 1; i <= 4; i++)
        {
            Engine.RegisterAsset("Tutorial/tut" + i, Art("tut" + i));
        }
        for (int i = 1; i <= 10; i++)
        {
            Engine.RegisterAsset("Images/Belt" + i, Art("Belt" + i));
        }
        for (int i = 1; i <= 3; i++)
        {
            Engine.RegisterAsset("Images/Bam" + i, Art("Bam" + i));
            Engine.RegisterAsset("Audio/Punch" + i, Clip("Punch" + i));
        }
        foreach (var name in new[] { "VictoryScreen", "DefeatScreen", "DrawScreen" })
        {
            Engine.RegisterAsset(name, Art(name));
        }

        var leaderBoardRow = Node(null, "LeaderBoardRow");
        foreach (var name in new[] { "Rank", "Name", "Wins", "Losses" })
        {
            MakeText(leaderBoardRow.transform, name, "");
        }
        leaderBoardRow.AddComponent<LeaderBoardRow>();
        Engine.RegisterAsset("UIPrefabs/LeaderBoardRow", leaderBoardRow);

        var fightRecordRow = Node(null, "FightRecordRow");
        foreach (var side in new[] { "AvatarLeft", "AvatarRight" })
        {
            MakeText(fightRecordRow.transform, side + "/Text", "");
            MakeText(fightRecordRow.transform, side + "/Points", "");
            // The side name appears twice in the path, as in AvatarLeft/Mask/AvatarLeft, and only
            // that innermost image gets a sprite.
            MakeImage(fightRecordRow.transform, side + "/Mask/" + side).sprite = Art("Avatar");
        }
        fightRecordRow.AddComponent<FightRecordRow>();
        Engine.RegisterAsset("UIPrefabs/FightRecordRow", fightRecordRow);

        for (int n = 1; n <= 2; n++)
        {
            var trophyCase = Node(null, "TrophyCase" + n);
            // Nine gloves; the belt is a full case's tenth trophy (TrophyCaseFiller darkens up to Glove9).
            for (int i = 1; i < TrophyCase.TrophiesPerCase; i++)
            {
                MakeImage(trophyCase.transform, "Glove" + i).color = Color.white;
            }
            MakeImage(trophyCase.transform, "BeltGrey").sprite = Art("BeltGrey");
            // The gold belt starts inactive and without a sprite, while the grey belt is active
            // and has one.
            MakeImage(trophyCase.transform, "BeltGold", false);
            for (int i = 1; i <= 4; i++)
            {
                // Node makes Level1 to Level4 on the way, so each Text sits under its own Level
                // object.
                MakeText(trophyCase.transform, "Level" + i + "/Text", "");
            }
            trophyCase.AddComponent<TrophyCaseFiller>();
            Engine.RegisterAsset("UIPrefabs/TrophyCase" + n, trophyCase);
        }

        var bam = Node(null, "Bam");
        var bamEffect = bam.AddComponent<Bam>();
        // The renderer is on a child named Sprite, not on the Bam object itself.
        bamEffect.spriteRenderer = Node(bam.transform, "Sprite").AddComponent<SpriteRenderer>();
        bamEffect.listSprites = new List<Sprite>();
        for (int i = 1; i <= 3; i++)
        {
            // These loads read the Bam1 to Bam3 sprites registered earlier in this method, so this
            // loop must stay after that registration.
            bamEffect.listSprites.Add(Resources.Load<Sprite>("Images/Bam" + i));
        }
        Engine.RegisterAsset("Prefabs/Bam", bam);

        // The row's root object itself carries the Image and the Button, with Name and Avatar as
        // children.
        var friendRow = MakeButton(null, "FriendListRow").gameObject;
        MakeText(friendRow.transform, "Name", "");
        MakeImage(friendRow.transform, "Avatar");
        friendRow.AddComponent<FriendListRow>();
        Engine.RegisterAsset("UIPrefabs/FriendListRow", friendRow);
    }
}
