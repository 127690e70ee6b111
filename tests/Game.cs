using System;
using System.IO;
using System.Threading;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;

/// <summary>
/// Starts the host's scenes as a fresh run of the game with the settings a test gives, and runs
/// the host's commands.
/// </summary>
public static class Game
{
    /// <summary>
    /// A new player's way from the disclaimer through the tutorial to the Facebook sign-in.
    /// </summary>
    public const string SignIn = "wait 0.1\nclick Canvas/Disclaimer/Button/Button\nwait 0.1\n"
        + "click Canvas/Disclaimer/Tutorial/NextButton\nwait 0.1\nclick Canvas/Disclaimer/Tutorial/NextButton\nwait 0.1\n"
        + "click Canvas/Disclaimer/Tutorial/FacebookButton\nwait 0.1\n";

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
}
