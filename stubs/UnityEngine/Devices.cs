// Stand-in for the Unity engine: the device (application, screen, webcam, input, prefs) fed by environment variables, JSON, UNET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum UserAuthorization
    {
        WebCam = 1,
        Microphone = 2
    }

    public static class Application
    {
        /// <summary>From UNITY_PLATFORM (a RuntimePlatform name), Android by default.</summary>
        public static RuntimePlatform platform =>
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), true, out RuntimePlatform p) ? p : RuntimePlatform.Android;

        /// <summary>
        /// Completes at once here, with no prompt shown, while Unity asks the user for access; and
        /// HasUserAuthorization below always answers true, while Unity reports whether access was
        /// granted.
        /// </summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) => new AsyncOperation();
        public static bool HasUserAuthorization(UserAuthorization mode) => true;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => Environment.GetEnvironmentVariable("DEVICE_ID") is string id && id != "" ? id : Environment.MachineName;
        /// <summary>
        /// A fixed 8192 in this stub, while Unity reports the limit of the graphics device in use.
        /// </summary>
        public static int maxTextureSize => 8192;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is always 1080 by 1920 here, a portrait phone size; Unity gives the real size
        /// of the screen or window.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static int sleepTimeout { get; set; } = -2;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public enum KeyCode
    {
        None = 0,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
    }

    /// <summary>Kept in memory; when PLAYERPREFS names a file, loaded from it (JSON) on first use and written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static string file;

        static Dictionary<string, object> Data
        {
            get
            {
                if (data == null)
                {
                    data = new Dictionary<string, object>();
                    file = Environment.GetEnvironmentVariable("PLAYERPREFS");
                    if (File.Exists(file))
                    {
                        foreach (JProperty p in JObject.Parse(File.ReadAllText(file)).Properties())
                        {
                            data[p.Name] = p.Value.Type == JTokenType.Integer ? (int)p.Value
                                : p.Value.Type == JTokenType.Float ? (float)p.Value : (object)(string)p.Value;
                        }
                    }
                }
                return data;
            }
        }

        static void Set(string key, object value)
        {
            Data[key] = value;
            Save();
        }

        public static void Save()
        {
            if (!string.IsNullOrEmpty(file))
            {
                File.WriteAllText(file, JsonConvert.SerializeObject(Data, Formatting.Indented));
            }
        }

        internal static void Forget() => data = null;

        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);

        public static void DeleteAll()
        {
            Data.Clear();
            Save();
        }
    }

    /// <summary>JSON of public fields (not properties), as Unity's JsonUtility.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);

        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                base.GetSerializableMembers(objectType).Where(m => m is FieldInfo).ToList();
        }
    }

    public struct WebCamDevice
    {
        internal string deviceName;
        public string name => deviceName;
    }

    /// <summary>The camera "sees" the WEBCAM_IMAGE picture (read on Play), else a plain grey 320x240 frame.</summary>
    public sealed class WebCamTexture : Texture
    {
        int w = 16;
        int h = 16;
        Color32[] frame = new Color32[16 * 16];

        public WebCamTexture()
        {
        }

        public WebCamTexture(string deviceName)
        {
        }

        /// <summary>
        /// The device name and requested size are ignored in this stub; the frame size is set only
        /// by Play, from the picture or the grey fallback.
        /// </summary>
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
        }

        /// <summary>
        /// Always a single device named "Camera" here, while Unity lists the cameras actually
        /// present, which may be none.
        /// </summary>
        public static WebCamDevice[] devices => new[] { new WebCamDevice { deviceName = "Camera" } };

        public bool isPlaying { get; private set; }
        /// <summary>
        /// Always 0 in this stub, while Unity reports how far the camera image is rotated on the
        /// device.
        /// </summary>
        public int videoRotationAngle => 0;
        public override int width => w;
        public override int height => h;

        public void Play()
        {
            string file = Environment.GetEnvironmentVariable("WEBCAM_IMAGE");
            int fw = 0, fh = 0;
            Color32[] p = File.Exists(file) ? Texture2D.Decode(File.ReadAllBytes(file), out fw, out fh) : null;
            if (p == null)
            {
                (p, fw, fh) = (new Color32[320 * 240], 320, 240);
                Array.Fill(p, new Color32(128, 128, 128, 255));
            }
            (frame, w, h, isPlaying) = (p, fw, fh, true);
        }

        public void Stop() => isPlaying = false;
        public Color GetPixel(int x, int y) => frame[(y % h + h) % h * w + (x % w + w) % w];
        public Color32[] GetPixels32() => (Color32[])frame.Clone();
    }
}

namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }
    }

    /// <summary>
    /// This writer and the reader below have no members in this stub, unlike UNET's classes, which
    /// read and write values.
    /// </summary>
    public class NetworkWriter
    {
    }

    public class NetworkReader
    {
    }
}
