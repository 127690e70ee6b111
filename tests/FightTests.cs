/*
 * Each test builds on a relay that the constructor starts and Dispose stops, and xUnit makes a
 * fresh instance for every test. Opponents are made through Connect so that Dispose can disconnect
 * them. Start, Join and Match bring the game step by step from the menu into an active round, and
 * LoseRound, WinRound and NextRound play rounds through the opponent's messages or punches. Until,
 * Expect and Wait advance the game frame by frame and pump each opponent on every frame, while
 * Settled sleeps in real time and services one opponent before its messages are counted. Checks
 * read UI texts, health bar widths, fist positions, the face mesh and the results that
 * PlayfabManager and PlayfabFightRecord hold.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.OBVOVAN.Scripts.Audio;
using Assets.VideoChat;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using FaceTrackerExample;
using PhotonServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static UnityPhotonMessages;

/// <summary>
/// The fight: the game in this process, the relay beside it and the opponent played by a plain
/// Photon client that sends what the other player's game would.
/// </summary>
public class FightTests : IDisposable
{
    /// <summary>
    /// Waits a frame, runs the tutorial script and gives it a second; used before reading the score
    /// panel once a fight has returned to the menu.
    /// </summary>
    private const string Tutorial = "wait 0.1\n" + Game.Tutorial + "wait 1\n";
    private const string SignIn = Game.SignIn + "wait 1\n";
    /// <summary>
    /// Clicks the fight button and lets 0.1 s pass for the search to begin.
    /// </summary>
    private const string FightButton = "click Canvas/MainMenu/PreFight/FightButton\nwait 0.1";
    private const string Connecting = "Canvas/MainMenu/Connecting/";
    private const string Score = "Canvas/MainMenu/PanelGameScore";

    /// <summary>
    /// Screen pixels of one picture unit on the opponent view (128 units over 64% of 1920 pixels).
    /// </summary>
    private const float Unit = 1920 * 0.64f / 128;

    /// <summary>
    /// Pure blue, compared after Near has rounded every channel to 0 or 1.
    /// </summary>
    private static readonly Color Blue = new Color(0, 0, 1);

    /// <summary>
    /// Every game and every opponent in a test is pointed at this relay through _relay.Port.
    /// </summary>
    private readonly Relay _relay = new Relay(0);
    /// <summary>
    /// Every opponent made through Connect, so that Dispose can disconnect each one and the waits
    /// can pump each one.
    /// </summary>
    private readonly List<Opponent> _opponents = new List<Opponent>();

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own relay started here.
    /// </summary>
    public FightTests()
    {
        _relay.Start();
    }

    public void Dispose()
    {
        _opponents.ForEach(o => o.Disconnect());
        _relay.Stop();
    }

    // The jobs

    [Fact]
    public void FightButtonWaitsInARoomThatTheOpponentJoinsAndBackingOutLeavesIt()
    {
        Start();
        Game.Run(SignIn + FightButton);
        // The search has begun once the finding text shows, and the blue slot then reads
        // Connected.
        Expect(() => Text(Connecting + "FindingOpponent") == "Finding Opponent");
        Assert.Equal("Connected", Text(Connecting + "Blue/Image/Text"));

        // Back closes the Connecting panel; the opponent's random join then fails with a nonzero
        // return code because the game has left its room.
        Assert.DoesNotContain("Connecting", Game.Run("click " + Connecting + "Back\nwait 0.1\nshow Canvas/MainMenu"));
        var opponent = Connect(null);
        Expect(() => opponent.LastJoin != null);
        Assert.NotEqual(0, opponent.LastJoin.ReturnCode);

        // The texts still tell of the first room, so the opponent tries until the new one is there.
        Game.Run(FightButton);
        // The opponent retries a random join each time the last one came back without a room,
        // until the game has loaded the fight scene and the opponent has seen its LevelLoaded.
        Expect(() =>
        {
            if (opponent.CurrentRoom == null && opponent.LastJoin != null)
            {
                opponent.LastJoin = null;
                opponent.JoinAtRandom();
            }
            return SceneManager.GetActiveScene().name == "BoxingScene" && opponent.Sent(LevelLoaded).Any();
        });
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FriendsWhoPickEachOtherMeetInTheirRoom()
    {
        // All three sign-ins share one PlayFab store file, so the players made in the first two
        // are known to the third.
        var store = "PLAYFAB_STORE=" + Game.TempFile();
        Start(store);
        Game.Run(SignIn);
        // Ann's id, kept for Bob's challenge below; Bob, user 2, then signs in and challenges her,
        // and the callback gives the room the friend fight will use.
        var ann = PlayfabManager.Instance.PlayfabId;
        Start(store, "FB_USER=2:Bob");
        Game.Run(SignIn);
        string room = null;
        PlayfabFriendChallenge.ChallengeFriend(ann, name => room = name);

        Start(store, "FB_FRIENDS=2:Bob");
        var menu = "Canvas/MainMenu/";
        // Ann, whose friend list holds Bob, opens the list, picks his row, confirms the fight and
        // waits for him.
        Game.Run(SignIn + "click " + menu + "PreFight/Blue/Button\nwait 0.1\nclick " + menu + "FriendList/ScrollView/Viewport/Content/FriendListRow(Clone)\nwait 0.1\nclick " + menu + "ConfirmFightPanel/Panel/Confirm\nwait 0.1");
        Expect(() => Game.Run("show " + menu + "WaitingForFriend").Contains("Waiting for your friend to join"));
        // The opponent joins the challenge room by its name.
        var opponent = Connect(room);
        Expect(() => SceneManager.GetActiveScene().name == "BoxingScene" && opponent.Sent(LevelLoaded).Any());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void BothLoadedSwapIdsAndRoundOneStartsTwoSecondsLater()
    {
        var opponent = Join();
        // The game sends its PlayFab id and Facebook id 1, which comes from FB_USER=1:Ann set in
        // Start.
        Expect(() => opponent.Sent(SendPlayFabCalBack).Any());
        var ids = opponent.Sent(SendPlayFabCalBack).Single();
        Assert.Equal(new object[] { PlayfabManager.Instance.PlayfabId, "1" }, new[] { ids["pfid"], ids["fbid"] });
        // LevelLoaded is sent once, and while the opponent stays silent for 3 s the loader keeps
        // waiting.
        Assert.Single(opponent.Sent(LevelLoaded));
        Wait(3);
        Assert.Contains("Waiting for your opponent", Game.Run("show Canvas/Loader"));

        Loaded(opponent);
        // The loader goes between 1.9 and 2.2 s of game time after the opponent has loaded, so
        // round one starts about two seconds later.
        var loaded = Time.time;
        Expect(() => !Host.Find("Canvas/Loader").activeSelf);
        Assert.InRange(Time.time - loaded, 1.9f, 2.2f);
        // The opponent's ids come from the Hashtable that Loaded sends.
        Assert.Equal(new[] { "P2", "2" }, new[] { PlayfabManager.Instance.OpponentPlafabId, PlayfabManager.Instance.OpponentFacebookId });
        Assert.Equal(new object[] { "Fight", "FightLoop" }, new object[] { Music().lastOneShot.name, Music().clip.name });
        Assert.Contains("GlobalAudio (plays FightLoop)", Game.Run("show"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EachCameraPictureShowsOnTheOtherSide()
    {
        // The webcam picture holds red and Blue, so columns of the sent frame show where each
        // colour went.
        var opponent = Match("WEBCAM_IMAGE=" + Game.Png(Game.Picture(320, 240, Color.red, Blue)));
        Expect(() => opponent.Sent(ReceiveVideo).Any(), 5);
        // Frames sent in one second of game time, counted after Settled has let the opponent take
        // them: about 20 a second.
        int before = Settled(opponent).Sent(ReceiveVideo).Count;
        Wait(1);
        Assert.InRange(Settled(opponent).Sent(ReceiveVideo).Count - before, 19, 21);

        // The camera's picture, mirrored and squeezed to 128x128 between two black bands.
        var sent = Decode((byte[])opponent.Sent(ReceiveVideo).Last()["data"]);
        // Near rounds each channel, so small coding losses still match the pure colours.
        Assert.Equal(Color.red, Near(sent.GetPixel(100, 64)));
        Assert.Equal(Blue, Near(sent.GetPixel(30, 64)));
        Assert.Equal(Color.black, Near(sent.GetPixel(5, 64)));
        // Mirrored column by column: the picture's middle falls between columns 63 and 64.
        var final = FFLWebCamera.singleton.finalTexture;
        Assert.Equal(new[] { Blue, Color.red }, new[] { Near(final.GetPixel(63, 64)), Near(final.GetPixel(64, 64)) });

        // Saving EnemyVideo to a PNG and decoding it shows what the opponent's video put there:
        // green at the centre.
        var shown = Game.TempFile(".png");
        Game.Run("save EnemyVideo " + shown);
        Assert.Equal(Color.green, Near(Decode(File.ReadAllBytes(shown)).GetPixel(64, 64)));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FaceMeshFollowsThePointsAndItsBoxTravelsWithTheVideoAndNoFaceHitsItself()
    {
        // Points(-20, 0) places the face around x = -20.
        var opponent = Match("FACE_POINTS=" + Game.Points(-20, 0));
        Assert.DoesNotContain("NotFound", Game.Run("show Canvas"));
        Assert.True(Host.Find("Face").GetComponent<MeshRenderer>().enabled);
        // Right (-5, 0), top (-20, 15), left (-35, 0) and bottom (-20, -15): 15 units to each side
        // of -20, 0.
        Assert.Equal(new[] { -5, 0, -20, 15, -35, 0, -20, -15 }, Box());
        // The leftmost x, -35, appears as -3500 among the values to send.
        Assert.Equal(-3500, FFLFace.inst.faceXToSend.Min());
        Expect(() => (bool?)LastFrame(opponent)?["face"] == true, 5);
        // The box sent in the last frame equals the mesh's box.
        Assert.Equal(Box(), (int[])LastFrame(opponent)["box"]);

        Environment.SetEnvironmentVariable("FACE_POINTS", Game.Points(10, 5));
        Game.Run("wait 1");
        // With the face around 10, 5, the same 15-unit box gives 25, 5 then 10, 20 then -5, 5 then
        // 10, -10.
        Assert.Equal(new[] { 25, 5, 10, 20, -5, 5, 10, -10 }, Box());
        Expect(() => ((int[])LastFrame(opponent)["box"])[0] == 25);
        Assert.Equal(Box(), (int[])LastFrame(opponent)["box"]);

        // Cleared points mean no face: after 0.6 s the not-found text shows and the face mesh is
        // hidden.
        Environment.SetEnvironmentVariable("FACE_POINTS", null);
        Game.Run("wait 0.6");
        Assert.Contains("NotFound \"Face not found\"", Game.Run("show Canvas"));
        Assert.False(Host.Find("Face").GetComponent<MeshRenderer>().enabled);
        Expect(() => (bool?)LastFrame(opponent)?["face"] == false);
        // Over 5 s without a face the game hits the player 4 or 5 times, each costing 50 of the
        // 500 bar width, so 4 hits leave 300.
        Wait(5);
        int hits = Settled(opponent).Sent(ReceiveHit).Count;
        Assert.InRange(hits, 4, 5);
        Assert.Equal(500 - 50 * hits, Width("LocalHP"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PunchOnTheFaceLandsOnBothSidesAndOneBesideItDoesNot()
    {
        var opponent = Match("FACE_POINTS=" + Game.Points(-20, 0));
        // Tap(20, 10) turns picture units into screen pixels; see Tap below.
        Game.Run("press EnemyVideo " + Tap(20, 10));
        Expect(() => Landed("FistRightEnemy", 20, 10));
        // A landed punch makes one Bam and takes the enemy bar from 500 to 450.
        Expect(() => Bams() == 1 && Width("EnemyHP") == 450, 3);
        Assert.StartsWith("Punch", Music().lastOneShot.name);
        // The punch message carries the picture units 20 and 10, rounded to 3 places so float
        // error does not matter.
        Assert.Equal(new object[] { 20f, 10f }, opponent.Sent(ReceivePunch).Single().Values.Cast<float>().Select(v => (object)(float)Math.Round(v, 3)));

        // A tap at -20, 10 made 0.5 s later is still sent as a punch, the second one, but makes no
        // Bam and costs no health.
        Game.Run("wait 0.5\npress EnemyVideo " + Tap(-20, 10));
        Expect(() => Landed("FistLeftEnemy", -20, 10));
        Wait(0.5f);
        Assert.Equal(new object[] { 2, 1, 450 }, new object[] { opponent.Sent(ReceivePunch).Count, Bams(), Width("EnemyHP") });

        // The opponent's punch at -20, 0 hits: the local bar drops to 450 and the game reports one
        // hit; the punch at 20, 0 adds no hit and leaves the bar at 450.
        opponent.Punch(-20, 0);
        Expect(() => Landed("FistLeftLocal", -20, 0));
        Expect(() => Width("LocalHP") == 450 && opponent.Sent(ReceiveHit).Count == 1, 3);
        opponent.Punch(20, 0);
        Expect(() => Landed("FistRightLocal", 20, 0));
        Wait(0.5f);
        Assert.Equal(new object[] { 1, 2, 450 }, new object[] { opponent.Sent(ReceiveHit).Count, Bams(), Width("LocalHP") });
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ThreeRoundsWithAdsBetweenThemEndInTheResult()
    {
        // The opponent wins round 1: the end panel shows Round 2 with 3 on the countdown and no
        // banner; at 1 the banner shows and the banner screen replaces the panel, and once its
        // counter reads 1 the game sends NewRound within 3 s, with the ads gone and the music
        // stopped.
        const string Ads = "Canvas/RoundAds/";
        var opponent = Match("FACE_POINTS=" + Game.Points(-20, 0));
        WinRound(opponent);
        Expect(() => Game.Run("show " + Ads + "EndRoundPanel").Contains("RoundText \"Round 2\""), 1);
        Assert.Equal("3", Text(Ads + "EndRoundPanel/CountDownText"));
        Assert.False(Banner());
        Expect(() => Text(Ads + "EndRoundPanel/CountDownText") == "1", 3);
        Assert.True(Banner());
        Expect(() => Host.Find(Ads + "BannerAdScreen").activeInHierarchy, 2);
        Assert.False(Host.Find(Ads + "EndRoundPanel").activeInHierarchy);
        Expect(() => Text(Ads + "BannerAdScreen/CounterText") == "1", 7);
        Assert.Empty(opponent.Sent(NewRound));
        Expect(() => opponent.Sent(NewRound).Any(), 3);
        Assert.Equal("RoundAds", Game.Run("show Canvas/RoundAds").Trim());
        Assert.False(Banner());
        Wait(1);
        Assert.False(Music().isPlaying);

        // Round 2 starts with the fight sounds again and both bars full at 500; the player wins it
        // and loses round 3, so the fight ends 1 to 2.
        NextRound(opponent);
        Assert.Equal(new object[] { "Fight", "FightLoop", true }, new object[] { Music().lastOneShot.name, Music().clip.name, Music().isPlaying });
        Assert.Equal(new[] { 500, 500 }, new[] { Width("LocalHP"), Width("EnemyHP") });
        LoseRound(opponent);
        Expect(() => Game.Run("show " + Ads + "EndRoundPanel").Contains("RoundText \"Round 3\""), 1);
        Expect(() => opponent.Sent(NewRound).Count == 2, 12);
        NextRound(opponent);
        WinRound(opponent);
        // 0.7 s after the third round the end panel stays hidden, and the game goes back to the
        // menu while the opponent sees it leave.
        Wait(0.7f);
        Assert.False(Host.Find(Ads + "EndRoundPanel").activeInHierarchy);
        Expect(() => SceneManager.GetActiveScene().name == "Menu", 3);
        // 254 is Photon's leave event, which the opponent gets once the game has left the room.
        Expect(() => opponent.Received.Any(e => e.Code == 254));

        // (wins, losses) from PlayfabManager: the lost fight counts once.
        Assert.Equal((0, 1), Wins());
        var record = Records().Single();
        Assert.Equal(new object[] { false, 1, 2, "P2", "2" }, new object[] { record.won, record.roundsWon, record.roundsLost, record.pfId, record.fbId });
        var shown = Game.Run(Tutorial + "wait 0.5\nshow " + Score);
        Assert.Contains("WinOrLoose \"YOU LOSE!\"", shown);
        Assert.Contains("MyPoints \"1\"", shown);
        Assert.Contains("OpponentsPoints \"2\"", shown);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void OpponentWhoLeavesForfeitsAndTheNoticeShowsOnce()
    {
        var opponent = Match();
        // The game keeps waiting: it is still in the fight after 9 s, back at the menu within 3 s
        // more, and scores a 1 to 0 win.
        opponent.Disconnect();
        Wait(9);
        Assert.Equal("BoxingScene", SceneManager.GetActiveScene().name);
        Expect(() => SceneManager.GetActiveScene().name == "Menu", 3);
        Assert.Equal((1, 0), Wins());
        var record = Records().Single();
        Assert.Equal(new object[] { true, 1, 0 }, new object[] { record.won, record.roundsWon, record.roundsLost });
        var shown = Game.Run(Tutorial + "wait 0.5\nshow " + Score);
        Assert.Contains("WinOrLoose \"YOU WIN!\"", shown);
        Assert.Contains("MyPoints \"1\"", shown);
        Assert.Contains("ForfeitText \"Your opponent left the fight\"", shown);

        // A later return to the menu keeps the win on the panel but no longer shows the forfeit
        // notice.
        SceneManager.LoadScene("Menu");
        shown = Game.Run("wait 0.1\n" + Tutorial + "wait 0.5\nshow " + Score);
        Assert.Contains("WinOrLoose \"YOU WIN!\"", shown);
        Assert.DoesNotContain("ForfeitText", shown);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void VoiceWhilePushToTalkIsHeldReachesTheOpponentAndTheirsSilencesTheMusic()
    {
        // Item1 is the MIC_WAV value and Item2 the loud chunk's samples.
        var wav = Wav();
        var opponent = Match("MIC_WAV=" + wav.Item1, "FACE_POINTS=" + Game.Points(-20, 0));
        Assert.True(FFLAudioChatDLL.correctLodness > 0);
        // 1.2 s of real time pass, checked every 10 ms, and nothing is sent while the button is
        // up.
        var end = DateTime.UtcNow.AddSeconds(1.2);
        Until(Slowly(() => DateTime.UtcNow > end), 100);
        Assert.Empty(opponent.Sent(ReceiveAudio));

        Game.Run("press Canvas/PushToTalk 100 100");
        // While the button is held the voice goes out in pieces until one is marked last, and the
        // music is muted meanwhile.
        Expect(Slowly(() => opponent.Sent(ReceiveAudio).Any(p => (bool)p["last"])), 10);
        Assert.Equal(0, Music().volume);
        Game.Run("release Canvas/PushToTalk");
        // pieces holds every piece before the first one marked last, plus that one; their little
        // numbers must run 0, 1, 2 and on in order.
        var pieces = opponent.Sent(ReceiveAudio).TakeWhile(p => !(bool)p["last"]).ToList();
        pieces.Add(opponent.Sent(ReceiveAudio)[pieces.Count]);
        Assert.Equal(Enumerable.Range(0, pieces.Count), pieces.Select(p => (int)p["little"]));
        // Joined and turned back into floats, the pieces must give exactly the loud chunk.
        var voice = ByteConvertor.ToFloat(pieces.SelectMany(p => (byte[])p["sample"]).ToArray());
        Assert.Equal(wav.Item2, voice);
        Game.Run("wait 0.1");
        Assert.Equal(1, Music().volume);

        // Sending the same pieces back makes the game play them on Voice sample for sample; the
        // music drops to 0 while that plays and is back at 1 within 0.25 s.
        foreach (var piece in pieces)
        {
            opponent.Send(ReceiveAudio, piece);
        }
        var heard = Host.Find("Voice").GetComponent<AudioSource>();
        Expect(() => heard.isPlaying);
        var played = new float[heard.clip.samples];
        heard.clip.GetData(played, 0);
        Assert.Equal(wav.Item2, played);
        Game.Run("wait 0.05");
        Assert.Equal(0, Music().volume);
        Game.Run("wait 0.2");
        Assert.Equal(1, Music().volume);
        Assert.Empty(Engine.Errors);
    }

    // The rules

    [Theory]
    [InlineData(20, 2)]
    public void RoomAboveLevelZeroThatWaitsTooLongSearchesOneLevelLower(int wins, int steps)
    {
        // 20 wins put the player above level 0, and steps is how many times the waiting room moves
        // one level down.
        Start();
        Game.Run(SignIn);
        for (int i = 0; i < wins; i++)
        {
            PlayfabFightResults.ReportWinGame();
        }
        Game.Run(FightButton);
        // The watcher, given an empty room name, only lists the lobby's rooms; each new name means
        // the game has opened a new room.
        var watcher = Connect("");
        var rooms = new List<string>();
        Expect(() => Watch(watcher, rooms) && rooms.Count == 1, 4);
        // A new player (level 0) does not meet the player above level 0.
        var opponent = Connect(null);
        // A level 0 opponent joining at random is refused.
        Expect(() => opponent.LastJoin != null, 3);
        Assert.NotEqual(0, opponent.LastJoin.ReturnCode);
        // Every 24 s of game time one more room appears until steps moves have been made, and
        // after that none does.
        for (int step = 1; step <= steps + 1; step++)
        {
            Game.Run("wait 24");
            Expect(() => Watch(watcher, rooms), 3);
            Assert.Equal(step, rooms.Count);
            Assert.Equal(step <= steps, Until(() => Watch(watcher, rooms) && rooms.Count > step, 4));
        }
        // Down at level 0, the same player does.
        opponent.JoinAtRandom();
        Expect(() => SceneManager.GetActiveScene().name == "BoxingScene", 5);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TapWithinHalfASecondOrBetweenRoundsSendsNoPunch()
    {
        var opponent = Match("FACE_POINTS=" + Game.Points(-20, 0));
        // A second tap 0.3 s after the first sends nothing; a third one, 0.6 s after the first, is
        // sent.
        Game.Run("press EnemyVideo " + Tap(-20, 10) + "\nwait 0.3\npress EnemyVideo " + Tap(-20, 10));
        Assert.Single(Settled(opponent).Sent(ReceivePunch));
        Game.Run("wait 0.3\npress EnemyVideo " + Tap(-20, 10));
        Expect(() => opponent.Sent(ReceivePunch).Count == 2);

        LoseRound(opponent);
        // Between rounds a tap neither moves the fist, whose z stays 0, nor sends a punch.
        Game.Run("wait 1\npress EnemyVideo " + Tap(-20, 10) + "\nwait 0.2");
        Assert.Equal(0, Host.Find("Fists/FistLeftEnemy").transform.localPosition.z);
        Assert.Equal(2, Settled(opponent).Sent(ReceivePunch).Count);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PunchesLandingTogetherOnAnEmptyBarEndTheRoundOnce()
    {
        var opponent = Match("FACE_POINTS=" + Game.Points(-20, 0));
        // Ten punches empty the 500-wide bar 50 at a time; the two that follow land on the empty
        // bar together.
        for (int i = 1; i <= 10; i++)
        {
            opponent.Punch(-20, 0);
            Expect(() => Width("LocalHP") == 500 - 50 * i, 3);
        }
        opponent.Punch(-20, 0);
        opponent.Punch(-20, 0);
        Expect(() => opponent.Sent(RoundOver).Any());
        Expect(() => opponent.Sent(NewRound).Any(), 12);
        Wait(2);
        // Only one RoundOver and one NewRound are sent, and the music stays stopped until the next
        // round starts.
        Assert.Single(opponent.Sent(RoundOver));
        Assert.Single(opponent.Sent(NewRound));
        Assert.False(Music().isPlaying);
        NextRound(opponent);
        Assert.True(Music().isPlaying);
        Assert.Empty(Engine.Errors);
    }

    [Theory]
    [InlineData("WL", 1)]
    public void ForfeitKeepsTheRoundsWonAndDropsTheRoundsLost(string rounds, int score)
    {
        var opponent = Match("FACE_POINTS=" + Game.Points(-20, 0));
        // 'W' is a round the player wins, which LoseRound, named from the opponent's side, brings
        // about; each round waits for NewRound and then starts the next.
        for (int i = 0; i < rounds.Length; i++)
        {
            (rounds[i] == 'W' ? (Action<Opponent>)LoseRound : WinRound)(opponent);
            Expect(() => opponent.Sent(NewRound).Count == i + 1, 12);
            NextRound(opponent);
        }
        // Leaving after "WL" gives a won fight that keeps the one round won and drops the round
        // lost: 1 to 0.
        opponent.Disconnect();
        Expect(() => SceneManager.GetActiveScene().name == "Menu", 15);
        var record = Records().Single();
        Assert.Equal(new object[] { true, score, 0 }, new object[] { record.won, record.roundsWon, record.roundsLost });
        var shown = Game.Run(Tutorial + "wait 0.5\nshow " + Score);
        Assert.Contains("WinOrLoose \"YOU WIN!\"", shown);
        Assert.Contains("MyPoints \"" + score + "\"", shown);
        Assert.Contains("OpponentsPoints \"0\"", shown);
        Assert.Empty(Engine.Errors);
    }

    // The opponent and the steps of a fight

    private void Start(params string[] settings)
    {
        // Points the game at this test's relay and puts FB_USER=1:Ann ahead of the given settings.
        Game.Start("Menu", new[] { "PHOTON_SERVER=127.0.0.1:" + _relay.Port, "FB_USER=1:Ann" }.Concat(settings).ToArray());
    }

    private Opponent Connect(string room)
    {
        var opponent = new Opponent(room);
        _opponents.Add(opponent);
        // Fails the test at once when the opponent cannot reach the relay.
        Assert.True(opponent.ConnectToRegionMaster("us"));
        return opponent;
    }

    /// <summary>
    /// Signs in, fights at random and lets the opponent join: the fight scene is loaded.
    /// </summary>
    private Opponent Join(params string[] settings)
    {
        Start(settings);
        Game.Run(SignIn + FightButton);
        Expect(() => Text(Connecting + "FindingOpponent") == "Finding Opponent");
        var opponent = Connect(null);
        Expect(() => SceneManager.GetActiveScene().name == "BoxingScene");
        return opponent;
    }

    /// <summary>
    /// As Join, then the opponent's game loads too, and round 1 starts.
    /// </summary>
    private Opponent Match(params string[] settings)
    {
        var opponent = Join(settings);
        Loaded(opponent);
        Expect(() => RoundController.Instance.IsRoundActive);
        return opponent;
    }

    /// <summary>
    /// The opponent's game has loaded the fight too; what it sends reaches the game's next frame.
    /// </summary>
    private void Loaded(Opponent opponent)
    {
        opponent.Send(LevelLoaded, null, true);
        opponent.Send(SendPlayFabCalBack, new Hashtable { ["pfid"] = "P2", ["fbid"] = "2" });
        // 100 ms of real time lets both messages reach the relay before the game's next frame.
        Thread.Sleep(100);
    }

    /// <summary>
    /// The opponent's bar runs out: ten hits, then its game ends the round and sends the eleventh.
    /// </summary>
    private void LoseRound(Opponent opponent)
    {
        // Ten hits take the enemy bar from 500 to 0 in steps of 50.
        for (int i = 0; i < 10; i++)
        {
            opponent.Send(ReceiveHit);
        }
        Expect(() => Width("EnemyHP") == 0, 5);
        // RoundOver comes from the opponent's side, then one more hit lands on the empty bar, and
        // the round must end.
        opponent.Send(RoundOver, null, true);
        opponent.Send(ReceiveHit);
        Expect(() => !RoundController.Instance.IsRoundActive, 3);
    }

    /// <summary>
    /// The opponent punches the player's face until the bar has run out and the game ends the round.
    /// </summary>
    private void WinRound(Opponent opponent)
    {
        // ended counts the RoundOver messages already sent, so the wait below asks for exactly one
        // more.
        int ended = opponent.Sent(RoundOver).Count;
        for (int i = 0; i < 11; i++)
        {
            // Punches at -20, 0, where Points(-20, 0) puts the face, 0.5 s apart.
            opponent.Punch(-20, 0);
            Wait(0.5f);
        }
        Expect(() => opponent.Sent(RoundOver).Count == ended + 1 && !RoundController.Instance.IsRoundActive, 3);
    }

    private void NextRound(Opponent opponent)
    {
        // The opponent asks for the next round, and the game must start it within 3 s.
        opponent.Send(NewRound, null, true);
        Expect(() => RoundController.Instance.IsRoundActive, 3);
    }

    /// <summary>
    /// Frames until the condition holds, the opponents taking what came and sending their video.
    /// </summary>
    private bool Until(Func<bool> condition, float seconds = 30)
    {
        return Game.Until(() =>
        {
            // On each frame every opponent first takes its messages and sends its video, and only
            // then is the condition tested.
            _opponents.ForEach(o => o.Pump());
            return condition();
        }, seconds);
    }

    private void Expect(Func<bool> condition, float seconds = 30)
    {
        // Fails the test when the condition does not hold within the given game time.
        Assert.True(Until(condition, seconds));
    }

    /// <summary>
    /// The condition after 10 ms of real time, for the microphone.
    /// </summary>
    private static Func<bool> Slowly(Func<bool> condition)
    {
        return () =>
        {
            // The sleep is in real time, not game time, and comes before every check.
            Thread.Sleep(10);
            return condition();
        };
    }

    /// <summary>
    /// The opponent has taken all that the game sent so far.
    /// </summary>
    private static Opponent Settled(Opponent opponent)
    {
        // 100 ms for messages still in flight, then one service so that the counts are complete.
        Thread.Sleep(100);
        opponent.Service();
        return opponent;
    }

    /// <summary>
    /// Frames back to back, the opponents taking what came and sending their video.
    /// </summary>
    private void Wait(float seconds)
    {
        // Runs about seconds / Host.FrameTime frames, pumping every opponent before each one.
        for (float waited = 0; waited < seconds; waited += Host.FrameTime)
        {
            _opponents.ForEach(o => o.Pump());
            Host.Wait(Host.FrameTime);
        }
    }

    /// <summary>
    /// Adds the room names the watcher's game lists hold; true once a list came back.
    /// </summary>
    private static bool Watch(Opponent watcher, List<string> rooms)
    {
        if (watcher.GameList == null)
        {
            return false;
        }
        // Only names not yet held are added, so rooms grows by new rooms alone; the list is then
        // cleared and asked for again.
        rooms.AddRange(watcher.GameList.Keys.Cast<string>().Except(rooms));
        watcher.GameList = null;
        watcher.OpGetGameList(Opponent.SkillLobby, null);
        return true;
    }

    // What the player sees and the backend holds

    private static string Text(string path)
    {
        return Host.Find(path).GetComponent<Text>().text;
    }

    private static int Width(string bar)
    {
        // The bar's mask width, rounded: 500 when full and 50 less for each hit.
        return (int)Math.Round(((RectTransform)Host.Find("Canvas/" + bar + "/Mask").transform).sizeDelta.x);
    }

    /// <summary>
    /// The fist is at the end of its flight, at picture units x, y.
    /// </summary>
    private static bool Landed(string name, float x, float y)
    {
        var at = Host.Find("Fists/" + name).transform.localPosition;
        // A z of -90 marks the end of the flight, and x and y must be within 0.1 unit.
        return Math.Abs(at.x - x) < 0.1f && Math.Abs(at.y - y) < 0.1f && at.z == -90;
    }

    private static int Bams()
    {
        // Counts the Bam copies now among the scene roots.
        return Engine.Roots().Count(r => r.name == "Bam(Clone)");
    }

    private static AudioSource Music()
    {
        return FFLGlobalAudio.inst.audioSource;
    }

    private static bool Banner()
    {
        var banner = typeof(AdmobBannerAd).GetField("_banner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Host.Find("Canvas/RoundAds").GetComponent<AdmobBannerAd>());
        // False while no banner has been made.
        return banner != null && ((GoogleMobileAds.Api.BannerView)banner).IsShown;
    }

    /// <summary>
    /// The face mesh's box as the game sends it: its outermost vertices, right, top, left, bottom.
    /// </summary>
    private static int[] Box()
    {
        var v = Host.Find("Face").GetComponent<MeshFilter>().mesh.vertices;
        // first picks the vertex that comes first under a key: -x gives the rightmost, -y the top,
        // x the leftmost and y the bottom, each then cut to an int x, y pair.
        Func<Func<Vector3, float>, Vector3> first = key => v.OrderBy(key).First();
        return new[] { first(p => -p.x), first(p => -p.y), first(p => p.x), first(p => p.y) }.SelectMany(p => new[] { (int)p.x, (int)p.y }).ToArray();
    }

    private static Hashtable LastFrame(Opponent opponent)
    {
        return opponent.Sent(ReceiveVideo).LastOrDefault();
    }

    private static (int, int) Wins()
    {
        // Stays (-1, -1) unless the callback runs before GetPlayerWins returns.
        var wins = (-1, -1);
        PlayfabManager.GetPlayerWins((w, l) => wins = (w, l));
        return wins;
    }

    private static List<FightRecord> Records()
    {
        List<FightRecord> records = null;
        // Stays null unless the callback runs before GetFightRecordsAsync returns.
        PlayfabFightRecord.GetFightRecordsAsync(list => records = list);
        return records;
    }

    // Settings and pictures made in code

    /// <summary>
    /// The screen position of a tap on the opponent view at picture units x, y from its centre.
    /// </summary>
    private static string Tap(float x, float y)
    {
        // Example: Unit is 1228.8 / 128 = 9.6, so Tap(20, 10) gives 540 + 192 = 732 and 1305.6 +
        // 96 = 1401.6, which is "732 1402"; 540 and 1305.6, which is 68% of 1920, are the view's
        // centre on screen.
        return Math.Round(540 + x * Unit) + " " + Math.Round(1920 * 0.68f + y * Unit);
    }

    private static Texture2D Decode(byte[] data)
    {
        // The 2x2 size is replaced by the picture's own size once LoadImage succeeds.
        var picture = new Texture2D(2, 2);
        picture.LoadImage(data);
        return picture;
    }

    private static Color Near(Color c)
    {
        // Each channel rounds to 0 or 1 and alpha is set to 1, so near-pure colours compare equal.
        return new Color((float)Math.Round(c.r), (float)Math.Round(c.g), (float)Math.Round(c.b), 1);
    }

    /// <summary>
    /// MIC_WAV: a second at 8 kHz, loud for its first tenth (one chunk) and silent after; and that
    /// chunk's samples.
    /// </summary>
    private static (string, float[]) Wav()
    {
        // Samples 0 to 799 follow 16000 times sin(0.3 i) and the rest are 0; at 8 kHz, 800 samples
        // are the first tenth of a second.
        Func<int, short> sample = i => (short)(i < 800 ? 16000 * Math.Sin(i * 0.3) : 0);
        // Dividing by 32768 gives the floats the voice should come back as; 16000, for example,
        // becomes about 0.488.
        return (Game.Wav(8000, sample), Enumerable.Range(0, 800).Select(i => sample(i) / 32768f).ToArray());
    }
}
