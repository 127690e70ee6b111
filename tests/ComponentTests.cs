/*
 * Drives the game with scripts of lines such as wait, show, click, press, release, call and key,
 * passed to Game.Run after Game.Start has loaded a scene with NAME=value settings. Later steps
 * change those settings through environment variables. Each test checks the text Game.Run returns,
 * which lists object names with their state or their text in quotes, together with component
 * fields read directly or through reflection. Each test ends by asserting that Engine.Errors is
 * empty. The upper tests follow whole jobs of the menu, the music, the ads, the fight counters and
 * the test bench, and the lower ones pin single rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.OBVOVAN.Scripts.Audio;
using Assets.VideoChat;
using FaceTrackerExample;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ComponentTests
{
    private const string Permission = "Canvas/CameraPermission";

    /// <summary>
    /// Clicks the panel's settings button, lets 0.1 s pass, then prints the permission subtree so a
    /// test can see whether the panel came back.
    /// </summary>
    private const string Settings = "click " + Permission + "/CameraPermissionPanel/SettingsButton\nwait 0.1\nshow " + Permission;

    /// <summary>A new player's way from the disclaimer through the tutorial to the main menu.</summary>
    private const string SignIn = Game.SignIn + "wait 1.1\n";

    private const string Menu = "Canvas/MainMenu/";

    // The jobs

    [Fact]
    public void RefusedCameraShowsThePanelWhoseButtonAsksAgain()
    {
        // CAMERA_PERMISSION=denied makes the camera refuse, so after 0.2 s the permission panel is
        // up with its settings button and without the instruction text.
        Game.Start("Menu", "CAMERA_PERMISSION=denied");

        var shown = Game.Run("wait 0.2\nshow " + Permission);
        Assert.DoesNotContain("InstructionText", shown);
        Assert.Contains("SettingsButton", shown);
        // Still refused: the panel comes back, its button asking once.
        Assert.Contains("SettingsButton", Game.Run(Settings));
        Assert.False(FFLWebCamera.singleton.HasPermission);
        // The UnityEvent class keeps its listeners in a private list named calls; reading it shows
        // the button holds exactly one listener after the panel was shown twice, so showing the
        // panel again adds no second one.
        var calls = typeof(UnityEngine.Events.UnityEvent).GetField("calls", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Single((System.Collections.IList)calls.GetValue(Host.Find(Permission + "/CameraPermissionPanel/SettingsButton").GetComponent<Button>().onClick));

        // Allowed in the settings: the panel goes and face finding starts (no face: the instruction).
        Environment.SetEnvironmentVariable("CAMERA_PERMISSION", null);
        // With the variable cleared, the same button's ask is granted.
        shown = Game.Run(Settings);
        Assert.DoesNotContain("CameraPermissionPanel", shown);
        Assert.Contains("InstructionText", shown);
        Assert.True(FFLWebCamera.singleton.HasPermission);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MenuCameraFadesInShowsTheWebcamAndAsksForAFaceOnlyWhileNoneIsFound()
    {
        // Face points centred at 0, 0; the loop below uses them as the complete face.
        var face = Game.Points(0, 0);
        var green = new Color32(10, 200, 30, 255);
        // The webcam gives a plain green 320x240 picture, so any pixel of what the frame shows
        // must be that green.
        Game.Start("Menu", "WEBCAM_IMAGE=" + Game.Png(Game.Picture(320, 240, green, green)), "FACE_POINTS=" + face);
        var frame = Host.Find("Canvas/FaceFrame").GetComponent<FaceOnMenu>();

        Assert.True(FFLWebCamera.singleton.HasPermission);
        Assert.True(frame.image.enabled);
        // The fade is on at once and still on at 0.6 s, when the frame's image is off; by 1.1 s
        // the fade is gone and the image is on again.
        Assert.Contains("PanelFade", Game.Run("show Canvas/FaceFrame"));
        Assert.Contains("PanelFade", Game.Run("wait 0.6\nshow Canvas/FaceFrame"));
        Assert.False(frame.image.enabled);
        Assert.DoesNotContain("PanelFade", Game.Run("wait 0.5\nshow Canvas/FaceFrame"));
        Assert.True(frame.image.enabled);
        Assert.Equal(green, Host.Shown(Host.Find("Canvas/FaceFrame")).GetPixels32()[0]);

        // A face is all its points: one short of them is no face.
        foreach (var (points, asked) in new[] { (face, false), (Game.Points(0, 0, 95), true), (null, true), (face, false) })
        {
            // Full face, one short, none, then full again: the instruction must appear and also go
            // away once the face is back, each case checked 0.2 s after the change.
            Environment.SetEnvironmentVariable("FACE_POINTS", points);
            Assert.Equal(asked, Game.Run("wait 0.2\nshow " + Permission).Contains("InstructionText"));
        }
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MusicLoopsOnTheKeptSourceAndPushToTalkLightsUpWhileHeld()
    {
        Game.Start("Menu");
        var source = Host.Find("GlobalAudio").GetComponent<AudioSource>();

        // After 0.5 s the menu loop plays and loops; its start time is kept to prove that
        // reloading Menu does not restart it.
        Game.Run("wait 0.5");
        Assert.Equal("MenuLoop", source.clip.name);
        Assert.True(source.isPlaying && source.loop);
        var started = Started(source);
        SceneManager.LoadScene("Menu");
        Game.Run("wait 0.5");
        Assert.Equal(started, Started(source));

        // The fight scene keeps the very same AudioSource object, now looping FightLoop after the
        // Fight one-shot at round start.
        SceneManager.LoadScene("BoxingScene");
        Game.Run("wait 0.1\ncall Fight StartNewRound");
        Assert.Same(source, Host.Find("GlobalAudio").GetComponent<AudioSource>());
        Assert.Equal("FightLoop", source.clip.name);
        Assert.True(source.isPlaying && source.loop);
        Assert.Equal("Fight", source.lastOneShot.name);
        Game.Run("call GlobalAudio PlayPunch");
        Assert.StartsWith("Punch", source.lastOneShot.name);
        // A fourth round has no sound: the last one stays.
        for (int round = 1; round <= 4; round++)
        {
            // lastOneShot records the newest one-shot, so an unchanged name means round 4 played
            // nothing.
            FFLGlobalAudio.inst.PlayRoundSound(round);
            Assert.Equal(round < 4 ? "Round" + round : "Round3", source.lastOneShot.name);
        }

        var button = Host.Find("Canvas/PushToTalk").GetComponent<Image>();
        // Pressing at 540, 200 puts the button in its pushed state, tints it green and sets
        // isPlayerSay; releasing undoes all three.
        Assert.Contains("PushToTalk <Pushed>", Game.Run("press Canvas/PushToTalk 540 200\nshow Canvas/PushToTalk"));
        Assert.Equal(Color.green, button.color);
        Assert.True(PushToTalk.isPlayerSay);
        Assert.Contains("PushToTalk <NotPushed>", Game.Run("release Canvas/PushToTalk\nshow Canvas/PushToTalk"));
        Assert.Equal(Color.white, button.color);
        Assert.False(PushToTalk.isPlayerSay);

        // Back from the fight the menu loop starts again.
        SceneManager.LoadScene("Menu");
        // A later start time than before proves the loop was started again, not merely left
        // playing.
        Game.Run("wait 0.5");
        Assert.Equal("MenuLoop", source.clip.name);
        Assert.True(Started(source) > started);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void InterstitialPausesTheVideoAndItsCloseAsksForTheNextRound()
    {
        // The game is pointed at this relay through relay.Port, read after Start.
        var relay = new PhotonServer.Relay(0);
        relay.Start();
        // The opponent is made without a room name and connects only once the game is already
        // searching.
        var opponent = new Opponent(null);
        try
        {
            Game.Start("Menu", "PHOTON_SERVER=127.0.0.1:" + relay.Port);
            Game.Run(SignIn + "click " + Menu + "PreFight/FightButton");
            Assert.True(Game.Until(() => Host.Find(Menu + "Connecting/FindingOpponent").GetComponent<Text>().text == "Finding Opponent"));
            opponent.ConnectToRegionMaster("us");
            // The opponent sees the game's LevelLoaded and answers with its own, and the game then
            // begins sending video frames.
            Assert.True(Game.Until(opponent, () => opponent.Sent(UnityPhotonMessages.LevelLoaded).Any()));
            opponent.Send(UnityPhotonMessages.LevelLoaded);
            Assert.True(Game.Until(opponent, () => opponent.Sent(UnityPhotonMessages.ReceiveVideo).Any()));

            // Both ad callbacks run within 0.1 s, and on close the game asks the opponent for a
            // new round.
            var shown = Game.Run("call Canvas/RoundAds CreateInterstitialAd\ncall Canvas/RoundAds ShowInterstitialAd\nwait 0.1");
            Assert.Contains("OnAdOpened", shown);
            Assert.Contains("OnAdClosed", shown);
            Assert.True(Game.Until(opponent, () => opponent.Sent(UnityPhotonMessages.NewRound).Any()));
            // With what was received cleared and the opponent pumped for 0.5 s, no video arrives:
            // the video stays paused until the opponent's own NewRound.
            opponent.Received.Clear();
            Game.Until(opponent, () => false, 0.5f);
            Assert.Empty(opponent.Sent(UnityPhotonMessages.ReceiveVideo));

            // The opponent's ad closed too: the next round starts and the video comes again.
            opponent.Send(UnityPhotonMessages.NewRound);
            Assert.True(Game.Until(opponent, () => opponent.Sent(UnityPhotonMessages.ReceiveVideo).Any()));
            // Rounds reads 2 once the second round has started.
            Assert.Equal(2, GlobalParams.Rounds);

            var banner = Host.Find("Canvas/RoundAds").GetComponent<AdmobBannerAd>();
            // The banner's shown state is read from the component's private _banner field through
            // Banner below.
            Game.Run("call Canvas/RoundAds ShowAd");
            Assert.True(Banner(banner).IsShown);
            Game.Run("call Canvas/RoundAds HideAd");
            Assert.False(Banner(banner).IsShown);
        }
        finally
        {
            opponent.Disconnect();
            relay.Stop();
        }
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FightCountersSpinTheLoaderAndShowFramesAndMessages()
    {
        Game.Start("BoxingScene");
        var spinner = Host.Find("Canvas/Loader/Spinner").transform;

        // At scene start the spinner is still scaling up; 0.2 s later it is full size, and its z
        // angle is lower after another 0.5 s.
        Assert.True(spinner.localScale.x < 1f);
        Game.Run("wait 0.2");
        Assert.Equal(Vector2.one, (Vector2)spinner.localScale);
        var turned = spinner.localEulerAngles.z;
        Game.Run("wait 0.5");
        Assert.True(spinner.localEulerAngles.z < turned);

        // A count of 7 is shown after the next second and 0 the second after, so the counter is
        // read and cleared once a second; FPS shows 30 for that second.
        FPSUnet.count = 7;
        var shown = Game.Run("wait 1\nshow Canvas");
        Assert.Contains("FPS \"30\"", shown);
        Assert.Contains("FPSUnet \"7\"", shown);
        Assert.Contains("FPSUnet \"0\"", Game.Run("wait 1\nshow Canvas"));
        Assert.Same(Host.Find("Canvas/Loader"), GlobalParams.loader);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TestBenchBlendsEditsParsesShowsTheCameraAndCountsRounds()
    {
        var pink = new Color32(200, 50, 100, 255);
        Game.Start("TestMesh", "WEBCAM_IMAGE=" + Game.Png(Game.Picture(320, 240, pink, pink)));
        // The first four logged lines of the first 0.05 s are the colour picks, each a channel
        // index from 0 to 2.
        var lines = Game.Run("wait 0.05").Split('\n').Select(l => l.Trim()).ToList();

        // Each pick (logged) is averaged with what the blend holds so far.
        var blend = new[] { 128 / 255.0, 128 / 255.0, 128 / 255.0 };
        // Example: picks 0 then 1 give red (0.502 + 1) / 2 = 0.751 and then 0.376, green 0.251
        // then 0.626, and blue 0.251 then 0.125.
        foreach (var pick in lines.Take(4).Select(int.Parse))
        {
            blend = blend.Select((c, i) => (c + (i == pick ? 1 : 0)) / 2).ToArray();
        }
        var blended = Host.Shown(Host.Find("Canvas/RawImage"));
        Assert.Equal(1024, blended.width);
        // 1024 * 512 + 512 is column 512 of row 512, the middle when the texture is 1024 on each
        // side; Near lets each channel differ by 1 from the rounded expectation.
        var pixel = blended.GetPixels32()[1024 * 512 + 512];
        Assert.Equal(blend.Select(c => (int)Math.Round(c * 255)), new int[] { pixel.r, pixel.g, pixel.b }, new Near());
        // The line logged right after the jsonMass JSON must read 3.
        Assert.Equal("3", lines[lines.FindIndex(l => l.StartsWith("{\"jsonMass\":")) + 1]);

        var mesh = Host.Find("Mesh").GetComponent<MeshFilter>();
        // Six keys, each followed by a frame wait, move the mesh's first three vertices to the
        // places asserted below.
        Game.Run("key W\nwait 0.05\nkey E\nwait 0.05\nkey A\nwait 0.05\nkey S\nwait 0.05\nkey Q\nwait 0.05\nkey D\nwait 0.05");
        var vertices = mesh.mesh.vertices;
        Assert.Equal(new Vector3(-0.55f, -0.45f, 0), vertices[0]);
        Assert.Equal(new Vector3(0.55f, -0.55f, 0), vertices[1]);
        Assert.Equal(new Vector3(-0.5f, 0.5f, 0), vertices[2]);

        // The Plane shows the webcam's pink picture.
        Assert.Equal(pink, Host.Shown(Host.Find("Plane")).GetPixels32()[0]);
        // The Levers log must name KOG.
        Assert.Contains("KOG", Game.Run("call Levers DoLog"));

        var indications = new List<string>();
        for (int i = 0; i < 5; i++)
        {
            // Skip(1) drops the first printed line, the RoundIndications object itself, leaving
            // its visible children; five samples one second apart read 3, 2 and 1, then the round
            // text for 0 and then 1.
            indications.Add(string.Join(" ", Game.Run("show Canvas/RoundIndications").Split('\n').Skip(1).Select(l => l.Trim()).Where(l => l != "")));
            Game.Run("wait 1");
        }
        Assert.Equal(new[] { "Three \"3\"", "Two \"2\"", "One \"1\"", "RoundText \"Round \\n0\"", "RoundText \"Round \\n1\"" }, indications);
        Assert.Empty(Engine.Errors);
    }

    // The rules

    [Fact]
    public void OnIphoneTheCameraIsNeverAllowedNorThePanelShown()
    {
        // On iPhone no panel is shown and permission stays false, yet the instruction text still
        // appears.
        Game.Start("Menu", "UNITY_PLATFORM=IPhonePlayer", "FACE_POINTS=" + Game.Points(0, 0));

        var shown = Game.Run("wait 0.5\nshow " + Permission);
        Assert.DoesNotContain("CameraPermissionPanel", shown);
        Assert.Contains("InstructionText", shown);
        Assert.False(FFLWebCamera.singleton.HasPermission);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ConnectingCountsSecondsOnASharedCounterThatTheFightButtonClears()
    {
        Game.Start("Menu", "PHOTON_SERVER=127.0.0.1:1");
        Game.Run(SignIn);

        var fight = "click " + Menu + "PreFight/FightButton\nwait 0.1\n";
        var back = "click " + Menu + "Connecting/Back\nwait 0.1\n";
        var time = "show " + Menu + "Connecting/Time";
        // Fight starts the counter at 0 and 2 s later it reads 2; Back and then Fight start it
        // over at 0, and after 1 s it reads 1.
        Assert.Contains("Time \"0 sec\"", Game.Run(fight + time));
        Assert.Contains("Time \"2 sec\"", Game.Run("wait 2\n" + time));
        Assert.Contains("Time \"0 sec\"", Game.Run(back + fight + time));
        Assert.Contains("Time \"1 sec\"", Game.Run("wait 1\n" + time));
        // Leaving by Back and opening the Choose button's way shows 2 sec, not 0: only the fight
        // button clears the shared counter.
        Assert.Contains("Time \"2 sec\"", Game.Run(back + "click " + Menu + "PreFight/ChooseButton\nwait 0.1\n" + time));
        Assert.Empty(Engine.Errors);
    }

    // The helpers

    private sealed class Near : IEqualityComparer<int>
    {
        /// <summary>
        /// Two values within 1 of each other count as equal, which absorbs the rounding of the
        /// blend.
        /// </summary>
        public bool Equals(int x, int y) => Math.Abs(x - y) <= 1;

        /// <summary>
        /// Every value hashes to 0, so equality is left wholly to Equals; values within 1 of each
        /// other could otherwise hash apart.
        /// </summary>
        public int GetHashCode(int value) => 0;
    }

    /// <summary>When the source last began to play (the stand-in keeps no play position).</summary>
    private static double Started(AudioSource source)
    {
        // Reads the private startTime field through reflection; the cast expects the field to hold
        // a double.
        return (double)typeof(AudioSource).GetField("startTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(source);
    }

    private static BannerView Banner(AdmobBannerAd ad)
    {
        // Reads the component's private _banner field through reflection.
        return (BannerView)typeof(AdmobBannerAd).GetField("_banner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ad);
    }
}
