using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using static UnityPhotonMessages;

/// <summary>
/// Starts the host's scenes as a fresh run of the game with the settings a test gives, and runs
/// the host's commands.
/// </summary>
public static class Game
{
    /// <summary>
    /// The tutorial's pages and its Facebook button, as a run after the first opens it.
    /// </summary>
    public const string Tutorial = "click Canvas/Disclaimer/Tutorial/NextButton\nwait 0.1\nclick Canvas/Disclaimer/Tutorial/NextButton\nwait 0.1\n"
        + "click Canvas/Disclaimer/Tutorial/FacebookButton\nwait 0.1\n";

    /// <summary>
    /// A new player's way from the disclaimer through the tutorial to the Facebook sign-in.
    /// </summary>
    public const string SignIn = "wait 0.1\nclick Canvas/Disclaimer/Button/Button\nwait 0.1\n" + Tutorial;

    private static readonly string[] Settings = { "PHOTON_SERVER", "PLAYFAB_STORE", "PLAYERPREFS", "DEVICE_ID", "UNITY_PLATFORM", "WEBCAM_IMAGE", "MIC_WAV", "FACE_POINTS", "FB_USER", "FB_FRIENDS", "CAMERA_PERMISSION" };

    /// <summary>
    /// A new file name in the temp folder, for a store, prefs or a picture.
    /// </summary>
    public static string TempFile(string extension = ".json")
    {
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
    }

    /// <summary>
    /// Settings are NAME=VALUE; the others go back to their defaults, and PlayFab gets a new
    /// store unless one is given.
    /// </summary>
    public static void Start(string scene, params string[] settings)
    {
        foreach (var name in Settings)
        {
            Environment.SetEnvironmentVariable(name, name == "PLAYFAB_STORE" ? TempFile() : null);
        }
        foreach (var setting in settings)
        {
            var pair = setting.Split(new[] { '=' }, 2);
            Environment.SetEnvironmentVariable(pair[0], pair[1]);
        }
        PlayfabManager.Instance = new PlayfabManager();
        Host.RealTime = false;
        Host.Start(scene);
    }

    public static string Run(string commands)
    {
        return Host.Run(commands);
    }

    /// <summary>
    /// Runs frames until the condition holds, giving the relay real time between them.
    /// </summary>
    public static bool Until(Func<bool> condition, float seconds = 10f)
    {
        for (float waited = 0; waited < seconds; waited += Host.FrameTime)
        {
            if (condition())
            {
                return true;
            }
            Host.Wait(Host.FrameTime);
            Thread.Sleep(2);
        }
        return condition();
    }

    /// <summary>
    /// Like Until, with a plain Photon client (an opponent or a friend) taking what came between
    /// the frames.
    /// </summary>
    public static bool Until(LoadBalancingClient client, Func<bool> condition, float seconds = 10f)
    {
        return Until(() =>
        {
            client.Service();
            return condition();
        }, seconds);
    }

    // Settings and pictures made in code

    /// <summary>
    /// A picture whose left half is one colour and right half another.
    /// </summary>
    public static Texture2D Picture(int width, int height, Color left, Color right)
    {
        var picture = new Texture2D(width, height);
        picture.SetPixels32(Enumerable.Range(0, width * height).Select(i => (Color32)(i % width < width / 2 ? left : right)).ToArray());
        return picture;
    }

    /// <summary>
    /// WEBCAM_IMAGE: the picture as a PNG file.
    /// </summary>
    public static string Png(Texture2D picture)
    {
        var file = TempFile(".png");
        File.WriteAllBytes(file, picture.EncodeToPNG());
        return file;
    }

    /// <summary>
    /// FACE_POINTS: points (a face is 96) on a circle of radius 15 around picture units x, y from
    /// the centre.
    /// </summary>
    public static string Points(int x, int y, int count = 96)
    {
        var file = TempFile(".txt");
        File.WriteAllLines(file, Enumerable.Range(0, count).Select(i => FormattableString.Invariant($"{64 + x + 15 * Math.Cos(i * Math.PI / 48):0.###} {64 + y + 15 * Math.Sin(i * Math.PI / 48):0.###}")));
        return file;
    }

    /// <summary>
    /// MIC_WAV: a second of 16-bit mono sound at that frequency, as a WAV file.
    /// </summary>
    public static string Wav(int frequency, Func<int, short> sample)
    {
        var file = TempFile(".wav");
        using (var w = new BinaryWriter(File.Create(file)))
        {
            // RIFF, WAVE, fmt: 16-bit PCM, one channel; data.
            foreach (var word in new[] { 0x46464952, 36 + 2 * frequency, 0x45564157, 0x20746D66, 16, 0x10001, frequency, 2 * frequency, 0x100002, 0x61746164, 2 * frequency })
            {
                w.Write(word);
            }
            Enumerable.Range(0, frequency).Select(sample).ToList().ForEach(w.Write);
        }
        return file;
    }
}

/// <summary>
/// The other player's game as the wire shows it: joins at random at level 0, a named room, or
/// only the lobby (""); sends a green picture with its face box every second; its face takes the
/// punches that land inside that box and sends the damage back.
/// </summary>
public sealed class Opponent : LoadBalancingClient
{
    public static readonly TypedLobby SkillLobby = new TypedLobby("SkillBasedLobby", LobbyType.SqlLobby);

    public readonly List<EventData> Received = new List<EventData>();
    public OperationResponse LastJoin;
    public System.Collections.IDictionary GameList;

    /// <summary>
    /// Its face at picture units (20, 10), radius 15, as FFLFace's box: right, top, left, bottom.
    /// </summary>
    private readonly int[] _box = { 35, 10, 20, 25, 5, 10, 20, -5 };
    private readonly byte[] _picture = Game.Picture(128, 128, Color.green, Color.green).EncodeToJPG();
    private readonly string _room;
    private int _actor;
    private float _sent = -1;

    public Opponent(string room)
    {
        _room = room;
    }

    public List<Hashtable> Sent(UnityPhotonMessages code)
    {
        return Received.Where(e => e.Code == (byte)code).Select(e => (Hashtable)e.Parameters[245]).ToList();
    }

    public void Send(UnityPhotonMessages code, Hashtable data = null, bool toAll = false)
    {
        OpRaiseEvent((byte)code, data ?? new Hashtable(), true, new RaiseEventOptions { Receivers = toAll ? ReceiverGroup.All : ReceiverGroup.Others });
    }

    public void JoinAtRandom()
    {
        OpJoinRandomRoom(new Hashtable(), 2, MatchmakingMode.RandomMatching, SkillLobby, "C0 = 0");
    }

    public void Punch(float x, float y)
    {
        Send(ReceivePunch, new Hashtable { ["x"] = x, ["y"] = y });
    }

    public void Pump()
    {
        Service();
        if (CurrentRoom != null && IsConnected && Time.time - _sent >= 1)
        {
            _sent = Time.time;
            Send(ReceiveVideo, new Hashtable { ["data"] = _picture, ["box"] = _box, ["face"] = true });
        }
    }

    public override void OnOperationResponse(OperationResponse response)
    {
        base.OnOperationResponse(response);
        switch (response.OperationCode)
        {
            case OperationCode.JoinLobby when _room == null:
                JoinAtRandom();
                break;
            case OperationCode.JoinLobby when _room == "":
                OpGetGameList(SkillLobby, null);
                break;
            case OperationCode.JoinLobby:
                OpJoinOrCreateRoom(_room, new RoomOptions { IsVisible = false, MaxPlayers = 2 }, CurrentLobby);
                break;
            case OperationCode.GetGameList:
                GameList = (System.Collections.IDictionary)response.Parameters[222];
                break;
            default:
                LastJoin = response;
                _actor = response.ReturnCode == 0 ? (int)response.Parameters[254] : 0;
                break;
        }
    }

    public override void OnEvent(EventData eventData)
    {
        base.OnEvent(eventData);
        if ((int)eventData.Parameters[254] == _actor)
        {
            return;
        }
        Received.Add(eventData);
        var punch = eventData.Code == (byte)ReceivePunch ? (Hashtable)eventData.Parameters[245] : null;
        if (punch != null && (float)punch["x"] < _box[0] * 1.1f && (float)punch["x"] > _box[4] * 1.1f && (float)punch["y"] < _box[3] * 1.1f && (float)punch["y"] > _box[7] * 1.1f)
        {
            Send(ReceiveHit);
        }
    }
}
