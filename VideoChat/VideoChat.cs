/*
 * Captures microphone audio and video from a webcam, a render texture or a supplied Texture2D, and
 * turns them into outgoing packets queued in audioPackets and videoPackets. It also applies
 * incoming packets to a looping output AudioSource clip and to networkTexture. Audio is read from
 * a one-second looping microphone clip, and each read becomes either a 4-byte silence marker or a
 * compressed block of samples. Video packets are told apart by payload length: 1 byte is a
 * refresh, 2 bytes a prime carrying rotation with the resolution in x and y, 3 bytes a confirm,
 * and anything longer an encoded image. A sender keeps sending prime packets until the peer's
 * confirm sets videoPrimed, and only then sends frames. New frames are built only while
 * videoPackets is empty, so whatever transmits the queue must also clear it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.VideoChat;

public static class VideoChat
{
    /// <summary>
    /// Chunk cursor for StepThroughVideo; Refresh only emits a frame while both coordinates are
    /// zero, and the deviceIndex setter resets them.
    /// </summary>
    public static int vX = 0;
    public static int vY = 0;
    public static GameObject vcObject;
    /// <summary>
    /// Outgoing queues. Each FromAudio call adds one packet; the video producers return early until
    /// videoPackets has been emptied.
    /// </summary>
    public static List<AudioPacket> audioPackets = new List<AudioPacket>();
    public static List<VideoPacket> videoPackets = new List<VideoPacket>();
    public static List<WebCamDevice> webCamDevices = new List<WebCamDevice>();

    /// <summary>
    /// Every incoming packet passed to ToAudio or ToVideo is recorded here until
    /// ClearReceivedPackets runs.
    /// </summary>
    public static List<AudioPacket> receivedAudioPackets = new List<AudioPacket>();
    public static List<VideoPacket> receivedVideoPackets = new List<VideoPacket>();
    public static string log = string.Empty;
    /// <summary>
    /// StepThroughVideo stops and saves its cursor once videoPackets holds this many packets.
    /// </summary>
    public static int chunksPerFrame = 10;
    /// <summary>
    /// SearchForChange emits no more leaf packets once videoPacketsSent reaches this cap; the frame
    /// producers reset the counter after each frame.
    /// </summary>
    public static int packetsPerFrame = 10;
    public static Material cameraView;
    public static bool noWebCam = false;
    public static Shader shader;
    public static int audioGroup = 1;
    public static int videoGroup = 2;
    /// <summary>
    /// Minimum spacing between frames is 1/framerate seconds, for example about 33 ms at 30.
    /// </summary>
    public static float framerate = 30;
    /// <summary>
    /// Change threshold on mean grayscale, with values in 0..1. A frame or chunk is sent only when
    /// its mean differs from the previous one by more than this amount.
    /// </summary>
    public static float pixelDeltaMagnitude = 0.002f;
    public static WebCamTexture webCamTexture = null;
    public static AudioSource audioIn;
    public static AudioSource audioOut;
    public static bool audioOut3D = false;
    public static bool videoPrimed = false;
    /// <summary>
    /// Sample rate of both the microphone and the output clip. Because both clips last one second,
    /// it is also the sample count at which positions wrap.
    /// </summary>
    public static int audioFrequency = 5000;
    public static int audioPacketSize = 500;
    /// <summary>
    /// A microphone read whose peak is below currentAudioThreshold counts as silent. ToAudio can
    /// raise the current value, and FromAudio restores audioThreshold once acousticDelay seconds
    /// have passed.
    /// </summary>
    public static float audioThreshold = 0.001f;
    public static float currentAudioThreshold = 0.001f;
    public static float acousticDelay = 1.1f;
    public static int chunkSize = 16;
    public static int colorBytes = 3; // each pixel is red(byte) + green(byte) + blue(byte)
    /// <summary>
    /// Evaluated once at type initialisation as 16*16*3 = 768. PreVideo recomputes it and
    /// chunkColors so that a chunkSize changed by SetVideoQuality is picked up.
    /// </summary>
    public static int chunkBytes = VideoChat.chunkSize * VideoChat.chunkSize * VideoChat.colorBytes;
    public static int chunkColors = VideoChat.chunkSize * VideoChat.chunkSize;
    public static bool localView = false;
    public static WebCamTexture[] webCamTextures;
    public static WebCamTexture tempWebCamTexture;
    public static RenderTexture renderTexture;
    public static Camera renderTextureCamera;
    public static bool pngCompression = false;
    public static Texture2D networkTexture;
    public static Texture2D previousLocalViewTexture;
    public static Texture2D localViewTexture;
    public static Texture2D tempChunk;
    public static Texture2D tempImage;
    public static Texture2D lastImage;
    public static byte[] tempBytes;
    public static Color[] colorsIn;
    public static Color[] colorsOut;
    public static Color[] lastColorsOut;
    public static Color32[] colors32;
    public static float[] audioRec;
    public static int audioHistoryLength = 10;
    public static int audioHistoryFlatCount = 0;
    public static int audioInHistoryFlatCount = 0;
    public static float audioFlatCountThreshold = 20;
    public static int micPosition = 0;
    public static int lastMicPosition = 0;
    public static int newAudioLength = 0;
    public static int oldAudioLength = 0;
    public static Speaker speaker;
    public static float refreshTimer = 0;
    public static bool acousticEchoCancellation = false;
    public static float acousticTimer = 0;
    public static float acousticDelayStart = 0;
    public static List<float> audioHistory;
    public static List<float> audioInHistory;
    public static int requestedWidth;
    public static int requestedHeight;
    public static int webCamWidth;
    public static int webCamHeight;
    /// <summary>
    /// At static initialisation both webCamWidth and webCamHeight are still 0, so this stays 0
    /// until PreVideo sets it from the running camera.
    /// </summary>
    public static int webCamColors = webCamWidth * webCamHeight;
    public static MeshFilter meshFilters;
    public static MeshRenderer meshRenderers;
    public static MeshCollider meshColliders;
    public static int videoPacketsSent = 0;
    public static int videoBytesSent = 0;
    public static int videoPacketBig = 0;
    public static float webCamInitTime = 0;
    public static float webCamDelay = 0f;
    public static float searchTimer;
    public static int lastOffsetX = 0;
    public static int lastOffsetY = 0;
    public static int lastChunkSize = 0;
    public static bool testMode = false;
    public static bool setup = false;
    /// <summary>
    /// Unix epoch in UTC, the base for CurrentTimestamp.
    /// </summary>
    public static DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
    private static int _deviceIndex = 0;

    /// <summary>
    /// Their lengths of 1, 2 and 3 bytes are what ToVideo switches on to tell a refresh, a prime
    /// and a confirm apart. They are rebuilt in the deviceIndex setter, so they stay null until a
    /// camera index is set.
    /// </summary>
    public static byte[] refreshPacket;
    public static byte[] rotationPacket;
    public static byte[] primePacket;

    public static EchoCancellation echoCancellation;

    /// <summary>
    /// Milliseconds since the Unix epoch in UTC, as a double. It stamps every outgoing packet.
    /// </summary>
    public static double CurrentTimestamp()
    {
        return (DateTime.UtcNow - epochStart).TotalMilliseconds;
    }

    /// <summary>
    /// Setting an index restarts video: it empties both outgoing queues and clears videoPrimed and
    /// setup. This makes the next PreVideo rebuild its buffers and the next frame call send a prime
    /// packet.
    /// </summary>
    public static int deviceIndex
    {
        get
        {
            return _deviceIndex;
        }

        set
        {
            if (videoPackets != null)
            {
                videoPackets.Clear();
            }
            if (audioPackets != null)
            {
                audioPackets.Clear();
            }

            videoPrimed = false;
            setup = false;

            if (WebCamTexture.devices.Length > 0 && !noWebCam)
            {
                // An index at or past the device count falls back to 0; for example, 3 with two
                // cameras selects camera 0.
                if (value < WebCamTexture.devices.Length)
                {
                    _deviceIndex = value;
                }
                else
                {
                    _deviceIndex = 0;
                }

                if (webCamDevices == null)
                {
                    webCamDevices = new List<WebCamDevice>();
                }

                // Devices are only appended and Contains skips ones already listed, so the indices
                // of earlier devices stay stable across calls.
                for (int i = 0; i < WebCamTexture.devices.Length; i++)
                {
                    if (!webCamDevices.Contains(WebCamTexture.devices[i]))
                    {
                        webCamDevices.Add(WebCamTexture.devices[i]);
                    }
                }

                // Keeps one WebCamTexture slot per known device. Array.Resize keeps existing
                // entries, so textures already created are reused rather than rebuilt.
                if (webCamTextures == null || webCamTextures.Length != webCamDevices.Count)
                {
                    Array.Resize(ref webCamTextures, webCamDevices.Count);
                }

                WebCamTexture wct = VideoChat.webCamTexture;
                if (wct != null)
                {
                    // Stops the current camera before switching so that two devices are not left
                    // playing.
                    wct.Stop();
                }

                for (int i = 0; i < webCamTextures.Length; i++)
                {
                    if (webCamTextures[i] == null)
                    {
                        webCamTextures[i] = new WebCamTexture(webCamDevices[i].name);
                    }
                }

                VideoChat.webCamTexture = webCamTextures[_deviceIndex];

                VideoChat.webCamTexture.Play();
                //Determine needed rotation
                VideoChat.rotationPacket = new byte[2] { Convert.ToByte(VideoChat.webCamTexture.videoRotationAngle / 90), 0x00 };
            }
            else
            {
                // With no usable camera the prime packet still carries a rotation byte of 1, which
                // the receiver turns into 90 degrees.
                VideoChat.rotationPacket = new byte[2] { Convert.ToByte(1), 0x00 };
            }

            refreshPacket = new byte[1] { 0x00  };

            primePacket = new byte[3] { 0x00, 0x00, 0x00 };

            // Frame capture and priming wait until webCamDelay seconds have passed since this
            // time.
            webCamInitTime = Time.time;
            VideoChat.vX = 0;
            VideoChat.vY = 0;
        }
    }

    /// <summary>
    /// Sets up video on addObject, or on a new quad, and then audio on the given sources, or on new
    /// ones.
    /// </summary>
    public static void Add(GameObject addObject = null, AudioSource addAudioIn = null, AudioSource addAudioOut = null)
    {
        AddVideo(addObject);
        AddAudio(addAudioIn, addAudioOut);
    }

    /// <summary>
    /// Shares one cameraView material across calls. It is built from the assigned shader if one is
    /// set, otherwise from the named rotatable shader, and only when no material exists yet.
    /// </summary>
    public static void AddVideo(GameObject addObject = null)
    {
        if (addObject)
        {
            vcObject = addObject;

            if (vcObject.GetComponent<Renderer>())
            {
                if (!cameraView && shader)
                {
                    cameraView = new Material(shader);
                }
                if (!cameraView)
                {
                    cameraView = new Material(Shader.Find("Custom/UnlitRotatableTexture"));
                }
                vcObject.GetComponent<Renderer>().material = cameraView;
            }

            // A UI target gets the material's _MainTex texture, not the material itself; ToVideo
            // later replaces it with networkTexture.
            if (vcObject.GetComponent<CanvasRenderer>())
            {
                if (!cameraView && shader)
                {
                    cameraView = new Material(shader);
                }
                if (!cameraView)
                {
                    cameraView = new Material(Shader.Find("Custom/UnlitRotatableTexture"));
                }
                vcObject.GetComponent<CanvasRenderer>().SetTexture(cameraView.GetTexture("_MainTex"));
            }
        }
        else
        {
            if (!cameraView && shader)
            {
                cameraView = new Material(shader);
            }
            if (!cameraView)
            {
                cameraView = new Material(Shader.Find("Custom/UnlitRotatableTexture"));
            }
            // Without a target, builds a quad spanning -1..1 in x and y with matching UV corners
            // and two triangles, so the material's texture fills it.
            vcObject = new GameObject("Quad");
            vcObject.AddComponent(typeof(MeshRenderer));
            MeshFilter filter = vcObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
            filter.mesh = new Mesh();
            filter.mesh.vertices = new Vector3[] { new Vector3(1, 1, 0), new Vector3(1, -1, 0), new Vector3(-1, 1, 0), new Vector3(-1, -1, 0) };
            filter.mesh.uv = new Vector2[] { new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1), new Vector2(0, 0) };
            filter.mesh.triangles = new int[] { 0, 1, 2, 2, 1, 3 };


            vcObject.GetComponent<Renderer>().material = cameraView;
        }
    }

    /// <summary>
    /// Replaces the outgoing audio queue, creates AudioSource objects for any source not supplied,
    /// and starts the microphone before the output clip is built.
    /// </summary>
    public static void AddAudio(AudioSource addAudioIn = null, AudioSource addAudioOut = null)
    {
        VideoChat.audioPackets = new List<AudioPacket>();

        VideoChat.audioIn = addAudioIn;
        VideoChat.audioOut = addAudioOut;

        if (!VideoChat.audioIn)
        {
            GameObject go = new GameObject("AudioIn");
            VideoChat.audioIn = go.AddComponent<AudioSource>();
            VideoChat.audioIn.playOnAwake = false;
        }

        if (!VideoChat.audioOut)
        {
            GameObject go = new GameObject("AudioOut");
            VideoChat.audioOut = go.AddComponent<AudioSource>();
            VideoChat.audioOut.playOnAwake = false;
        }
        InitMicrophone();

        // The output clip holds one second of mono audio (audioFrequency samples at audioFrequency
        // Hz) and loops. Positions written by ToAudio therefore land inside one repeating second,
        // which starts out silent.
        VideoChat.audioOut.clip = AudioClip.Create("AudioOut", VideoChat.audioFrequency, 1, VideoChat.audioFrequency, false);
        VideoChat.audioOut.loop = true;
        VideoChat.audioOut.Play();
        ClearAudioOut();
    }

    /// <summary>
    /// Records from the first microphone into a looping one-second clip. With no microphone
    /// present, audioIn.clip is left as it was.
    /// </summary>
    public static void InitMicrophone()
    {
        if (Microphone.devices.Length >= 1)
        {
            VideoChat.audioIn.clip = Microphone.Start(Microphone.devices[0].ToString(),true,1,VideoChat.audioFrequency);
            System.Diagnostics.Stopwatch micWait = System.Diagnostics.Stopwatch.StartNew();
            // Busy-waits on the main thread until the recording position passes 10% of the clip
            // (500 samples at 5000 Hz) or 1000 ms have elapsed, so that the first FromAudio call
            // has data to read.
            while (!(Microphone.GetPosition(Microphone.devices[0].ToString()) > VideoChat.audioFrequency * 0.1f) && micWait.ElapsedMilliseconds < 1000) { }
        }
    }

    /// <summary>
    /// Order matters: the deviceIndex setter runs last because it clears the fresh list and starts
    /// the camera that the frame calls depend on.
    /// </summary>
    public static void Init(int cameraIndex, float setFramerate)
    {
        VideoChat.framerate = setFramerate;
        VideoChat.videoPackets = new List<VideoPacket>();
        VideoChat.deviceIndex = cameraIndex;
    }

    /// <summary>
    /// Replaces the capture target with a new render texture at the requested size and a 24-bit
    /// depth buffer. renderTextureCamera must already be assigned.
    /// </summary>
    public static void InitRenderTexture()
    {
        if (VideoChat.renderTexture != null)
        {
            UnityEngine.Object.Destroy(VideoChat.renderTexture);
            VideoChat.renderTexture = null;
        }

        VideoChat.renderTexture = new RenderTexture(requestedWidth, requestedHeight, 24);
        VideoChat.renderTexture.antiAliasing = 1;
        renderTextureCamera.targetTexture = renderTexture;

    }

    /// <summary>
    /// Writes a zero buffer, sized to the clip's sample count, from position 0. audioIn.clip must
    /// exist.
    /// </summary>
    public static void ClearAudioIn()
    {
        float[] audioClear = new float[VideoChat.audioIn.clip.samples];
	    for(int i = 0; i < VideoChat.audioIn.clip.length; i++)
	    {
			audioClear[i] = 0;
	    }
	    VideoChat.audioIn.clip.SetData( audioClear, 0 );
	}

    /// <summary>
    /// Same as ClearAudioIn for the output clip; it does nothing if no output source exists.
    /// </summary>
    public static void ClearAudioOut()
	{
        if (VideoChat.audioOut == null)
        {
            return;
        }
		float[] audioClear = new float[VideoChat.audioOut.clip.samples];
	    for(int i = 0; i < VideoChat.audioOut.clip.length; i++)
	    {
			audioClear[i] = 0;
	    }
	    VideoChat.audioOut.clip.SetData( audioClear, 0 );
	}

    /// <summary>
    /// Emits one audio packet per call, covering the microphone samples recorded since
    /// lastMicPosition. Each packet carries that start position and its length so that the receiver
    /// can write it to the same place in its own looping clip.
    /// </summary>
    public static void FromAudio()
    {
        if(VideoChat.audioIn == null)
        {
            return;
        }

        // Echo suppression ends acousticDelay seconds (1.1 by default) after the last remote audio
        // arrived.
        if (acousticDelayStart + acousticDelay < Time.time)
        {
            currentAudioThreshold = audioThreshold;
        }

        if (Microphone.devices.Length >= 1)
        {
            VideoChat.micPosition = Microphone.GetPosition(Microphone.devices[0].ToString());
        }

        // When the microphone has not moved, sends a 4-byte silence marker that repeats the
        // previous read length.
        if (VideoChat.micPosition == VideoChat.lastMicPosition)
        {
            byte[] pData = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                pData[i] = Convert.ToByte(0);
            }
            VideoChat.audioPackets.Add(new AudioPacket(VideoChat.lastMicPosition, VideoChat.oldAudioLength, pData, CurrentTimestamp()));
        }
        else
        {
            if (VideoChat.micPosition > VideoChat.lastMicPosition)
            {
                VideoChat.newAudioLength = VideoChat.micPosition - VideoChat.lastMicPosition;
            }
            else
            {
                // Wrap-around of the looping clip: with a frequency of 5000, a last position of
                // 4800 and a current position of 300, the length is 5000 - 4800 + 300 = 500.
                VideoChat.newAudioLength = VideoChat.audioFrequency - VideoChat.lastMicPosition + VideoChat.micPosition;
            }

            VideoChat.audioRec = new float[VideoChat.newAudioLength];
            VideoChat.audioIn.clip.GetData(VideoChat.audioRec, VideoChat.lastMicPosition);

            List<float> rec = new List<float>(VideoChat.audioRec);
            // Sorting puts the loudest positive sample last, so rec[Count - 1] serves as the peak
            // in the silence test below.
            rec.Sort();

            float oldAvg;
            float newAvg;
            if (VideoChat.audioHistory == null)
            {
                oldAvg = 0;
                newAvg = rec.Average();
            }
            else
            {
                oldAvg = VideoChat.audioHistory.Average();
                newAvg = rec.Average();
            }

            // The read counts as flat when its mean is within 10% of the history mean or its peak
            // is below the threshold. For example, a history mean of 0.02 and a new mean of 0.021
            // differ by 0.001, which is under 0.002. When the history mean is zero or negative,
            // the first test can never pass.
            if (Mathf.Abs(oldAvg - newAvg) < oldAvg * 0.1f || rec[(rec.Count - 1)] < currentAudioThreshold)
            {
                byte[] pData = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    pData[i] = Convert.ToByte(0);
                }
                VideoChat.audioPackets.Add(new AudioPacket(VideoChat.lastMicPosition, VideoChat.audioRec.Length, pData, CurrentTimestamp()));
                audioHistoryFlatCount++;

                // More than audioFlatCountThreshold flat reads in a row (21 at the default of 20)
                // clear the speaker state.
                if (audioHistoryFlatCount > audioFlatCountThreshold)
                {
                    VideoChat.speaker = Speaker.None;
                }
            }
            else
            {
                audioHistoryFlatCount = 0;

                VideoChat.speaker = Speaker.Local;
                // Real audio is sent as compressed bytes; ToAudio reverses this with Decompress
                // and ToFloat.
                VideoChat.audioPackets.Add(new AudioPacket(VideoChat.lastMicPosition, VideoChat.audioRec.Length, CLZF2.Compress(ByteConvertor.ToByte(VideoChat.audioRec)), CurrentTimestamp()));
                VideoChat.lastMicPosition += VideoChat.audioRec.Length;
                if (VideoChat.lastMicPosition > VideoChat.audioFrequency)
                {
                    VideoChat.lastMicPosition -= VideoChat.audioFrequency;
                }
            }
            // On both branches the next read starts at the current microphone position.
            VideoChat.oldAudioLength = VideoChat.newAudioLength;
            VideoChat.lastMicPosition = VideoChat.micPosition;

            if (VideoChat.audioHistory == null)
            {
                VideoChat.audioHistory = new List<float>();
            }
            // Keeps roughly the last audioHistoryLength reads. With steady 500-sample reads the
            // history settles at 5000 values: the eleventh read pushes it to 5500, and the oldest
            // 500 are then dropped.
            VideoChat.audioHistory.AddRange(rec);
            if (VideoChat.audioHistory.Count > rec.Count * VideoChat.audioHistoryLength)
            {
                VideoChat.audioHistory.RemoveRange(0, rec.Count);
            }
        }
    }

    /// <summary>
    /// Readies the video buffers. A camera counts as started only once it plays and reports a width
    /// above 16, and until then nothing is built.
    /// </summary>
    public static void PreVideo()
    {
        if(VideoChat.webCamTextures != null)
        {
            if(VideoChat.webCamTextures.Length > 0)
            {
                if (webCamTexture != null)
                {
                    if (webCamTexture.isPlaying && webCamTexture.width > 16)
                    {
                        // Runs once after each device change: it records the camera size and
                        // rebuilds the working textures at the requested size and the chunk
                        // buffers at chunkSize.
                        if (!setup)
                        {
                            webCamWidth = webCamTexture.width;
                            webCamHeight = webCamTexture.height;
                            webCamColors = webCamWidth * webCamHeight;
                            colors32 = new Color32[webCamColors];

                            VideoChat.chunkBytes = VideoChat.chunkSize * VideoChat.chunkSize * VideoChat.colorBytes;
                            VideoChat.chunkColors = VideoChat.chunkSize * VideoChat.chunkSize;

                            if (VideoChat.tempImage != null)
                            {
                                // Each texture is made non-readable before Destroy, which releases
                                // its CPU-side copy.
                                VideoChat.tempImage.Apply(false, true);
                                UnityEngine.Object.Destroy(VideoChat.tempImage);
                                VideoChat.tempImage = null;
                                VideoChat.lastImage.Apply(false, true);
                                UnityEngine.Object.Destroy(VideoChat.lastImage);
                                VideoChat.lastImage = null;
                                VideoChat.tempChunk.Apply(false, true);
                                UnityEngine.Object.Destroy(VideoChat.tempChunk);
                                VideoChat.tempChunk = null;
                            }

                            VideoChat.tempImage = new Texture2D(VideoChat.requestedWidth, VideoChat.requestedHeight, TextureFormat.RGB24, false);
                            VideoChat.lastImage = new Texture2D(VideoChat.requestedWidth, VideoChat.requestedHeight, TextureFormat.RGB24, false);
                            VideoChat.tempChunk = new Texture2D(VideoChat.chunkSize, VideoChat.chunkSize, TextureFormat.RGB24, false);
                            VideoChat.tempBytes = new byte[VideoChat.chunkBytes];
                            VideoChat.colorsIn = new Color[VideoChat.chunkColors];
                            VideoChat.colorsOut = new Color[VideoChat.chunkColors];
                            VideoChat.setup = true;
                        }

                        // Local preview is refreshed at most once per frame interval. The preview
                        // from two updates ago is destroyed, and the one just replaced is kept in
                        // previousLocalViewTexture.
                        if ((VideoChat.localView == true) && (webCamTexture != null) && (VideoChat.setup == true) && (VideoChat.refreshTimer + (1.0f / VideoChat.framerate) < Time.time))
                        {
                            if (previousLocalViewTexture != null)
                            {
                                UnityEngine.Object.Destroy(previousLocalViewTexture);
                            }
                            previousLocalViewTexture = localViewTexture;
                            localViewTexture = new Texture2D(webCamWidth, webCamHeight, TextureFormat.RGB24, false);
                            colors32 = webCamTexture.GetPixels32();
                            localViewTexture.SetPixels32(colors32);
                            TextureScale.Bilinear(localViewTexture, requestedWidth, requestedHeight, true);
                        }
                    }
                }
            }
        }
        else
        {
            //Set up variables without webCamTextures
            VideoChat.chunkBytes = VideoChat.chunkSize * VideoChat.chunkSize * VideoChat.colorBytes;
            VideoChat.chunkColors = VideoChat.chunkSize * VideoChat.chunkSize;

            if (VideoChat.tempImage != null)
            {
                VideoChat.tempImage.Apply(false, true);
                UnityEngine.Object.Destroy(VideoChat.tempImage);
                VideoChat.tempImage = null;
                VideoChat.lastImage.Apply(false, true);
                UnityEngine.Object.Destroy(VideoChat.lastImage);
                VideoChat.lastImage = null;
                VideoChat.tempChunk.Apply(false, true);
                UnityEngine.Object.Destroy(VideoChat.tempChunk);
                VideoChat.tempChunk = null;
            }

            VideoChat.tempImage = new Texture2D(VideoChat.requestedWidth, VideoChat.requestedHeight, TextureFormat.RGB24, false);
            VideoChat.lastImage = new Texture2D(VideoChat.requestedWidth, VideoChat.requestedHeight, TextureFormat.RGB24, false);
            VideoChat.tempChunk = new Texture2D(VideoChat.chunkSize, VideoChat.chunkSize, TextureFormat.RGB24, false);
            VideoChat.tempBytes = new byte[VideoChat.chunkBytes];
            VideoChat.colorsIn = new Color[VideoChat.chunkColors];
            VideoChat.colorsOut = new Color[VideoChat.chunkColors];
            VideoChat.setup = true;
        }
    }

    /// <summary>
    /// Advances the frame timer once the interval has passed. PreVideo's local-view gate reads the
    /// same timer, so this should be called after it.
    /// </summary>
    public static void PostVideo()
    {
        if(VideoChat.refreshTimer + (1.0f / VideoChat.framerate) < Time.time)
        {
            VideoChat.refreshTimer = Time.time;
        }
    }

    /// <summary>
    /// Queues a 1-byte refresh packet at (0,0) and then the frame's change data. It runs only while
    /// the StepThroughVideo cursor is at the start, and tempImage must already hold the new frame.
    /// </summary>
    public static void Refresh()
    {
        if(VideoChat.vX == 0 && VideoChat.vY == 0)
        {
            VideoPacket videoPacket = new VideoPacket(VideoChat.vX, VideoChat.vY, VideoChat.refreshPacket, CurrentTimestamp());
            VideoChat.videoPackets.Add(videoPacket);

            // Every SetVideoQuality preset makes chunkSize equal to the image width, which selects
            // the whole-image path; smaller chunk sizes select the quadrant search.
            if (VideoChat.chunkSize == VideoChat.tempImage.width)
            {
                SendVideoOnChange();
            }
            else
            {
                SearchForChange(VideoChat.tempImage, VideoChat.lastImage, 0, 0, tempImage.width, tempImage.height);
            }
        }
    }

    /// <summary>
    /// Coroutine version of FromVideo that captures through renderTextureCamera. If packets are
    /// still queued or the interval has not elapsed, it yields once and does nothing.
    /// </summary>
    public static System.Collections.IEnumerator FromVideoRenderTexture()
	{
		if(VideoChat.videoPackets.Count > 0 || VideoChat.refreshTimer + (1.0f/VideoChat.framerate) > Time.time)
		{
			yield return false;
		}
		else if(VideoChat.webCamInitTime + VideoChat.webCamDelay < Time.time)
		{
			VideoChat.refreshTimer = Time.time;
			if(VideoChat.videoPrimed == true)
			{
                if (VideoChat.tempImage != null && VideoChat.tempImage.width != VideoChat.chunkSize)
                {
                    VideoChat.tempImage.Apply(false, true);
                }
				UnityEngine.Object.Destroy(VideoChat.tempImage);
				VideoChat.tempImage = null;

                if(VideoChat.renderTexture == null)
                {
                    VideoChat.InitRenderTexture();
                }
                else
                {
                    // A newly created render texture is not rendered here; an existing one is
                    // re-rendered before the read.
                    VideoChat.renderTextureCamera.Render();
                }
				VideoChat.tempImage = new Texture2D(VideoChat.renderTexture.width, VideoChat.renderTexture.height, TextureFormat.RGB24, false);

				// Pixels are read only after the frame has finished rendering; until then the
				// render texture may not hold the new image.
				yield return new WaitForEndOfFrame();

				// ReadPixels reads from RenderTexture.active. Resetting it to null afterwards
				// returns later rendering to the screen.
				RenderTexture.active = VideoChat.renderTexture;
				VideoChat.tempImage.ReadPixels(new Rect(0,0,VideoChat.tempImage.width,VideoChat.tempImage.height), 0, 0);
				if(VideoChat.renderTexture.width != VideoChat.requestedWidth || VideoChat.renderTexture.height != VideoChat.requestedHeight)
				{
					TextureScale.Bilinear(VideoChat.tempImage, VideoChat.requestedWidth, VideoChat.requestedHeight, false);
				}
				RenderTexture.active = null;

                VideoChat.Refresh();
                VideoChat.videoPacketsSent = 0;
			}
			else
			{
				VideoChat.PrimeVideo();
			}
		}
	}

    /// <summary>
    /// Same flow as FromVideo, but the frame comes from the given texture. That texture must be
    /// CPU-readable for GetPixels32.
    /// </summary>
    public static void FromVideoTexture2D(Texture2D texture2D)
    {
        if(videoPackets.Count > 0 || refreshTimer + (1.0f / framerate) > Time.time)
        {
            return;
        }

        if (VideoChat.webCamInitTime + VideoChat.webCamDelay < Time.time)
        {
            VideoChat.refreshTimer = Time.time;
            if (VideoChat.videoPrimed == true)
            {
                if (VideoChat.tempImage != null && VideoChat.tempImage.width != VideoChat.chunkSize)
                {
                    VideoChat.tempImage.Apply(false, true);
                }
                UnityEngine.Object.Destroy(VideoChat.tempImage);
                VideoChat.tempImage = null;
                // The copy starts at the source size and is scaled to the requested size only when
                // the two differ.
                VideoChat.tempImage = new Texture2D(texture2D.width, texture2D.height, TextureFormat.RGB24, false);

                colors32 = texture2D.GetPixels32();
                VideoChat.tempImage.SetPixels32(colors32);

                if (texture2D.width != VideoChat.requestedWidth || texture2D.height != VideoChat.requestedHeight)
                {
                    TextureScale.Bilinear(VideoChat.tempImage, VideoChat.requestedWidth, VideoChat.requestedHeight, false);
                }

                VideoChat.Refresh();
                VideoChat.videoPacketsSent = 0;
            }
            else
            {
                VideoChat.PrimeVideo();
            }
        }
    }

    /// <summary>
    /// Takes one webcam frame per interval, once the device delay has passed. Before videoPrimed is
    /// set it only sends prime packets. webCamTexture must be non-null unless noWebCam is set.
    /// </summary>
    public static void FromVideo()
    {
        if (videoPackets.Count > 0 || refreshTimer + (1.0f / framerate) > Time.time)
        {
            return;
        }

        if (noWebCam == false && webCamTexture.width > 16)
        {
            if (VideoChat.webCamInitTime + VideoChat.webCamDelay < Time.time)
            {
                VideoChat.refreshTimer = Time.time;
                if (VideoChat.videoPrimed == true)
                {
                    if (VideoChat.tempImage != null && VideoChat.tempImage.width != VideoChat.chunkSize)
                    {
                        VideoChat.tempImage.Apply(false, true);
                    }
                    UnityEngine.Object.Destroy(VideoChat.tempImage);
                    VideoChat.tempImage = null;
                    // tempImage is rebuilt at the camera size each frame and then scaled. The
                    // previous one is made non-readable first, unless it is a chunk-sized texture.
                    VideoChat.tempImage = new Texture2D(webCamWidth, webCamHeight, TextureFormat.RGB24, false);

                    colors32 = webCamTexture.GetPixels32();
                    VideoChat.tempImage.SetPixels32(colors32);

                    if (webCamWidth != VideoChat.requestedWidth || webCamHeight != VideoChat.requestedHeight)
                    {
                        TextureScale.Bilinear(VideoChat.tempImage, VideoChat.requestedWidth, VideoChat.requestedHeight, false);
                    }

                    VideoChat.Refresh();
                    VideoChat.videoPacketsSent = 0;
                    VideoChat.videoBytesSent = 0;
                    VideoChat.videoPacketBig = 0;
                }
                else
                {
                    VideoChat.PrimeVideo();
                }
            }
        }
    }

	/// <summary>
	/// Replaces the queue with a single prime packet whose x and y carry the requested resolution.
	/// It is resent each interval until the peer's 3-byte confirm arrives through ToVideo.
	/// </summary>
	private static void PrimeVideo()
	{
        if (VideoChat.webCamInitTime + VideoChat.webCamDelay < Time.time)
        {
            VideoChat.videoPackets.Clear();
            VideoPacket videoPacket = new VideoPacket(VideoChat.requestedWidth, VideoChat.requestedHeight, VideoChat.rotationPacket, CurrentTimestamp());
            VideoChat.videoPackets.Add(videoPacket);
        }
	}

    /// <summary>
    /// Whole-image path. Both frames are shrunk to a quarter of their width and height (128 to 32,
    /// which is 1024 pixels) and compared by mean grayscale; sorting does not change the mean. On a
    /// change, lastImage takes the new frame and is encoded whole into one packet at (0,0).
    /// </summary>
    private static void SendVideoOnChange()
    {
        if (VideoChat.lastImage == null)
        {
            return;
        }

        Texture2D scaledImage = new Texture2D(VideoChat.tempImage.width, VideoChat.tempImage.height, TextureFormat.RGB24, false);
        scaledImage.SetPixels32(VideoChat.tempImage.GetPixels32());
        TextureScale.Bilinear(scaledImage, VideoChat.tempImage.width / 4, VideoChat.tempImage.height / 4, false);
        Color[] tempPixels = scaledImage.GetPixels();
        scaledImage.Apply(false, true);
        UnityEngine.Object.Destroy(scaledImage);

        List<float> temp = new List<float>();
        for (int i = 0; i < tempPixels.Length; i++)
        {
            temp.Add(tempPixels[i].grayscale);
        }
        temp.Sort();

        Texture2D scaledLastImage = new Texture2D(VideoChat.lastImage.width, VideoChat.lastImage.height, TextureFormat.RGB24, false);
        scaledLastImage.SetPixels32(VideoChat.lastImage.GetPixels32());
        TextureScale.Bilinear(scaledLastImage, VideoChat.lastImage.width / 4, VideoChat.lastImage.height / 4, false);
        Color[] lastPixels = scaledLastImage.GetPixels();
        scaledLastImage.Apply(false, true);
        UnityEngine.Object.Destroy(scaledLastImage);

        List<float> lastTemp = new List<float>();
        for (int i = 0; i < lastPixels.Length; i++)
        {
            lastTemp.Add(lastPixels[i].grayscale);
        }
        lastTemp.Sort();

        if (Mathf.Abs(temp.Average() - lastTemp.Average()) > pixelDeltaMagnitude)
        {
            VideoChat.colors32 = VideoChat.tempImage.GetPixels32();
            VideoChat.lastImage.SetPixels32(VideoChat.colors32);
            // PNG is lossless and JPG is lossy. In both cases the receiver decodes with LoadImage,
            // so either format works.
            if (VideoChat.pngCompression)
            {
                VideoChat.tempBytes = VideoChat.lastImage.EncodeToPNG();
            }
            else
            {
                VideoChat.tempBytes = VideoChat.lastImage.EncodeToJPG();
            }

            VideoPacket videoPacket = new VideoPacket(0, 0, VideoChat.tempBytes, CurrentTimestamp());
            VideoChat.videoPackets.Add(videoPacket);
            
            VideoChat.videoPacketsSent++;
            VideoChat.videoBytesSent += VideoChat.tempBytes.Length;
            if (VideoChat.videoPacketBig < VideoChat.tempBytes.Length)
            {
                VideoChat.videoPacketBig = VideoChat.tempBytes.Length;
            }
        }
    }

    /// <summary>
    /// Quadtree search. The mean grayscale of the new image, shrunk to a quarter, is compared with
    /// that of the old image, shrunk to an eighth. Changed regions are split into four until the
    /// width equals chunkSize, and each changed leaf is sent with its offset. Width must reach
    /// chunkSize by repeated halving.
    /// </summary>
    private static void SearchForChange(Texture2D newImage, Texture2D oldImage, int offsetX, int offsetY, int chunkX, int chunkY)
    {
        Texture2D scaledImage = new Texture2D(newImage.width, newImage.height, TextureFormat.RGB24, false);
        scaledImage.SetPixels32(newImage.GetPixels32());
        TextureScale.Bilinear(scaledImage, newImage.width / 4 , newImage.height / 4, false);
        Color[] tempPixels = scaledImage.GetPixels();
        scaledImage.Apply(false, true);
        UnityEngine.Object.Destroy(scaledImage);

        List<float> temp = new List<float>();
        for (int i = 0; i < tempPixels.Length; i++)
        {
            temp.Add(tempPixels[i].grayscale);
        }
        temp.Sort();

        Texture2D scaledLastImage;
        if (oldImage != null)
        {
            scaledLastImage = new Texture2D(oldImage.width, oldImage.height, TextureFormat.RGB24, false);
        }
        else
        {
            // With no old image, a new blank texture is used, so the new region is compared
            // against that.
            oldImage = new Texture2D(newImage.width, newImage.height, TextureFormat.RGB24, false);
            scaledLastImage = new Texture2D(oldImage.width, oldImage.height, TextureFormat.RGB24, false);
        }
        scaledLastImage.SetPixels32(oldImage.GetPixels32());
        TextureScale.Bilinear(scaledLastImage, oldImage.width / 8, oldImage.height / 8, false);
        Color[] lastPixels = scaledLastImage.GetPixels();
        scaledLastImage.Apply(false, true);
        UnityEngine.Object.Destroy(scaledLastImage);

        List<float> lastTemp = new List<float>();
        for (int i = 0; i < lastPixels.Length; i++)
        {
            lastTemp.Add(lastPixels[i].grayscale);
        }
        lastTemp.Sort();

        // Once packetsPerFrame leaf packets have been sent, the rest of the tree is not examined,
        // even where it changed.
        if (VideoChat.videoPacketsSent < VideoChat.packetsPerFrame)
        {
            if (Mathf.Abs(temp.Average() - lastTemp.Average()) >= pixelDeltaMagnitude)
            {
                // At a leaf, the chunk is copied into lastImage at its offset so later comparisons
                // see it, and is then encoded from tempChunk, which is chunkSize by chunkSize.
                if (newImage.width == VideoChat.chunkSize)
                {
                    colorsOut = newImage.GetPixels();

                    if (VideoChat.lastImage != null)
                    {
                        VideoChat.lastImage.SetPixels(offsetX, offsetY, VideoChat.chunkSize, VideoChat.chunkSize, colorsOut);
                        VideoChat.lastImage.Apply(false, false);
                    }

                    VideoChat.tempChunk.SetPixels(colorsOut);
                    newImage.Apply(false, true);
                    oldImage.Apply(false, true);

                    UnityEngine.Object.Destroy(newImage);
                    UnityEngine.Object.Destroy(oldImage);

                    if (VideoChat.pngCompression)
                    {
                        VideoChat.tempBytes = VideoChat.tempChunk.EncodeToPNG();
                    }
                    else
                    {
                        VideoChat.tempBytes = VideoChat.tempChunk.EncodeToJPG();
                    }

                    VideoPacket videoPacket = new VideoPacket(offsetX, offsetY, VideoChat.tempBytes, CurrentTimestamp());
                    VideoChat.videoPackets.Add(videoPacket);
                    VideoChat.videoPacketsSent++;
                    VideoChat.videoBytesSent += VideoChat.tempBytes.Length;
                    if (VideoChat.videoPacketBig < VideoChat.tempBytes.Length)
                    {
                        VideoChat.videoPacketBig = VideoChat.tempBytes.Length;
                    }
                    VideoChat.lastOffsetX = offsetX;
                    VideoChat.lastOffsetY = offsetY;
                    VideoChat.lastChunkSize = VideoChat.chunkSize;
                }
                else
                {
                    // Stepping by half the width and height visits the four quadrants. For
                    // example, a 256 image with chunkSize 64 recurses through 128 down to 64,
                    // giving at most 16 leaves.
                    for (int i = 0; i < newImage.width; i += newImage.width / 2)
                    {
                        for (int j = 0; j < newImage.height; j += newImage.height / 2)
                        {
                            Texture2D newSubImage = new Texture2D(newImage.width / 2, newImage.height / 2, TextureFormat.RGB24, false);
                            Texture2D oldSubImage = new Texture2D(oldImage.width / 2, oldImage.height / 2, TextureFormat.RGB24, false);
                            newSubImage.SetPixels(newImage.GetPixels(i, j, newImage.width / 2, newImage.height / 2));
                            oldSubImage.SetPixels(oldImage.GetPixels(i, j, oldImage.width / 2, oldImage.height / 2));
                            VideoChat.SearchForChange(newSubImage, oldSubImage, offsetX + i, offsetY + j, newSubImage.width, newSubImage.height);
                            VideoChat.lastChunkSize = newImage.width;

                            UnityEngine.Object.Destroy(newSubImage);
                            UnityEngine.Object.Destroy(oldSubImage);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans the chunk grid column by column, starting at (vX, vY), and compares each chunk in
    /// tempImage with the same region of lastImage. It stops when the queue reaches chunksPerFrame
    /// and leaves the cursor on the chunk just queued, so the next call resumes there. Because
    /// lastImage was already updated, that chunk then compares equal.
    /// </summary>
    private static void StepThroughVideo()
    {
        int x = VideoChat.vX;
        while (x < VideoChat.requestedWidth)
        {
            int y = VideoChat.vY;
            while (y < VideoChat.requestedHeight)
            {
                // Chunks that would reach past the right or top edge are skipped.
                if (x + VideoChat.chunkSize > VideoChat.requestedWidth)
                {
                    VideoChat.vX = 0;
                    break;
                }
                if (y + VideoChat.chunkSize > VideoChat.requestedHeight)
                {
                    VideoChat.vY = 0;
                    break;
                }

                VideoChat.colorsOut = VideoChat.tempImage.GetPixels(x, y, VideoChat.chunkSize, VideoChat.chunkSize);
                VideoChat.lastColorsOut = VideoChat.lastImage.GetPixels(x, y, VideoChat.chunkSize, VideoChat.chunkSize);

                List<float> colorsOutFloats = new List<float>();
                for (int i = 0; i < VideoChat.colorsOut.Length; i++)
                {
                    colorsOutFloats.Add(VideoChat.colorsOut[i].grayscale);
                }

                List<float> lastColorsOutFloats = new List<float>();
                for (int i = 0; i < VideoChat.lastColorsOut.Length; i++)
                {
                    lastColorsOutFloats.Add(VideoChat.lastColorsOut[i].grayscale);
                }

                colorsOutFloats.Sort();
                lastColorsOutFloats.Sort();

                // Each chunk is judged by the mean of its darkest and brightest 10% of grayscale
                // values. With chunkSize 16 that is 25 of the 256 values at each end.
                int tenPercent = Mathf.FloorToInt(0.1f * colorsOutFloats.Count);
                float lowAverage = 0;
                float lastLowAverage = 0;
                for (int i = 0; i < tenPercent; i++)
                {
                    lowAverage += colorsOutFloats[i];
                }
                lowAverage /= tenPercent;
                for (int i = 0; i < tenPercent; i++)
                {
                    lastLowAverage += lastColorsOutFloats[i];
                }
                lastLowAverage /= tenPercent;

                int tenPercentHigh = Mathf.FloorToInt(0.1f * colorsOutFloats.Count);
                float highAverage = 0;
                float lastHighAverage = 0;
                for (int i = (colorsOutFloats.Count - 1); i > (colorsOutFloats.Count - 1) - tenPercentHigh; i--)
                {
                    highAverage += colorsOutFloats[i];
                }
                highAverage /= tenPercentHigh;
                for (int i = (lastColorsOutFloats.Count - 1); i > (lastColorsOutFloats.Count - 1) - tenPercentHigh; i--)
                {
                    lastHighAverage += lastColorsOutFloats[i];
                }
                lastHighAverage /= tenPercentHigh;

                if (Mathf.Abs(lowAverage - lastLowAverage) > pixelDeltaMagnitude || Mathf.Abs(highAverage - lastHighAverage) > pixelDeltaMagnitude)
                {
                    VideoChat.lastImage.SetPixels(x, y, VideoChat.chunkSize, VideoChat.chunkSize, VideoChat.colorsOut);
                    VideoChat.tempChunk.SetPixels(VideoChat.colorsOut);
                    if (VideoChat.pngCompression)
                    {
                        VideoChat.tempBytes = VideoChat.tempChunk.EncodeToPNG();
                    }
                    else
                    {
                        VideoChat.tempBytes = VideoChat.tempChunk.EncodeToJPG();
                    }
                    VideoPacket videoPacket = new VideoPacket(x, y, VideoChat.tempBytes, CurrentTimestamp());
                    VideoChat.videoPackets.Add(videoPacket);
                    if(VideoChat.videoPackets.Count == VideoChat.chunksPerFrame)
                    {
                        VideoChat.vX = x;
                        VideoChat.vY = y;
                        return;
                    }
                }
                y += VideoChat.chunkSize;
            }
            // A saved vY applies only to the column being resumed; every later column starts at
            // the bottom.
            VideoChat.vY = 0;
            x += VideoChat.chunkSize;
        }
        VideoChat.vX = 0;
    }

    public static void ClearReceivedPackets()
    {
        receivedAudioPackets.Clear();
        receivedVideoPackets.Clear();
    }

    /// <summary>
    /// Plays a remote audio packet by writing it into the looping output clip at the sender's
    /// position.
    /// </summary>
    public static void ToAudio(int position, int length, byte[] data, double timestamp)
    {
        if(VideoChat.audioOut == null)
        {
            return;
        }

        receivedAudioPackets.Add(new AudioPacket(position, length, data, timestamp));

        // Any 4-byte payload is read as a silence marker. A length of 0 means nothing to write;
        // otherwise that span is filled with zeros.
        if(data.Length == 4)
        {
            if(length == 0)
            {
                return;
            }
            WriteBlankAudio(position, length);
        }
        else
        {
            float[] decompressedAudio = ByteConvertor.ToFloat(CLZF2.Decompress(data));
            VideoChat.audioOut.clip.SetData(decompressedAudio, position);

            if (VideoChat.audioInHistory == null)
            {
                VideoChat.audioInHistory = new List<float>();
            }
            VideoChat.audioInHistory.AddRange(decompressedAudio);
            if (VideoChat.audioInHistory.Count > decompressedAudio.Length * VideoChat.audioHistoryLength)
            {
                VideoChat.audioInHistory.RemoveRange(0, decompressedAudio.Length);
            }
            audioInHistoryFlatCount = 0;

            VideoChat.speaker = Speaker.Remote;
            // While echo cancellation is on, each remote packet raises the local threshold to 1.
            // Samples lie within -1..1, so local reads count as silent until acousticDelay seconds
            // pass without remote audio.
            if (echoCancellation == EchoCancellation.on)
            {
                VideoChat.currentAudioThreshold = 1f;
                VideoChat.acousticDelayStart = Time.time;
            }
        }
    }

    /// <summary>
    /// Writes zeros for a silent span, clamped to the clip length; for example, 7000 against a
    /// 5000-sample clip writes 5000. It counts consecutive silent packets, and real audio in
    /// ToAudio resets that count.
    /// </summary>
    public static void WriteBlankAudio(int position, int length)
    {
        if (length <= 0)
        {
            return;
        }
        length = Mathf.Min(length, VideoChat.audioOut.clip.samples);
        float[] writeData = new float[length];
        for (int i = 0; i < length; i++)
        {
            writeData[i] = 0;
        }
        VideoChat.audioOut.clip.SetData(writeData, position);

        if (VideoChat.audioInHistory == null)
        {
            VideoChat.audioInHistory = new List<float>();
        }
        VideoChat.audioInHistory.AddRange(writeData);
        if (VideoChat.audioInHistory.Count > writeData.Length * VideoChat.audioHistoryLength)
        {
            VideoChat.audioInHistory.RemoveRange(0, writeData.Length);
        }
        audioInHistoryFlatCount++;
    }
    
    /// <summary>
    /// Dispatches an incoming video packet by payload length. Image chunks are only written to
    /// networkTexture's pixel data, and the next refresh packet uploads them with Apply.
    /// </summary>
    public static void ToVideo(int x, int y, byte[] data, double timestamp)
    {
        receivedVideoPackets.Add(new VideoPacket(x, y, data, timestamp));

        switch (data.Length)
        {
            case 1:
                //Refresh
                if (networkTexture)
                {
                    networkTexture.Apply(false);
                }
                Debug.Log("Refresh Packet");
                break;
            case 2:
                //Reinitialize Network Texture using prime packet resolution
                Debug.Log("New Prime Packet incoming...");
                // For a prime packet, x and y carry the resolution. Sizes that are not positive,
                // or are larger than the GPU allows, are ignored.
                if (x <= 0 || y <= 0 || x > SystemInfo.maxTextureSize || y > SystemInfo.maxTextureSize)
                {
                    Debug.Log("Prime Packet resolution out of range");
                    break;
                }
                if(networkTexture != null)
                {
                    networkTexture.Apply(false,true);
                    UnityEngine.Object.Destroy(networkTexture);
                    networkTexture = null;
                }
                networkTexture = new Texture2D(x, y, TextureFormat.RGB24, false);

                if (vcObject != null)
                {
                    if (vcObject.GetComponent<Renderer>() != null)
                    {
                        vcObject.GetComponent<Renderer>().material.SetTexture("_MainTex", networkTexture);
                    }
                    if (vcObject.GetComponent<CanvasRenderer>() != null)
                    {
                        vcObject.GetComponent<CanvasRenderer>().SetTexture(networkTexture);
                    }
                }
                else
                {
                    Debug.Log("vcObject is null");
                }

                //set shader rotation
                Quaternion rotation = Quaternion.Euler(0f, 0f, data[0] * 90);
                Matrix4x4 rotationMatrix = Matrix4x4.TRS(Vector3.zero, rotation, new Vector3(1f, 1f, 1f));
                if (cameraView != null)
                {
                    cameraView.SetMatrix("_Rotation", rotationMatrix);
                }
                else
                {
                    Debug.Log("cameraView is null");
                }

                //Send confirm packet back
                VideoPacket videoPacket = new VideoPacket(0, 0, primePacket, CurrentTimestamp());
                VideoChat.videoPackets.Add(videoPacket);
                break;
            // Receiving a confirm sets videoPrimed, so this side's frame calls send image data
            // instead of prime packets.
            case 3:
                //Confirm Prime Packet received
                Debug.Log("Confirm Packet");
                videoPrimed = true;
                break;
            default:
                Debug.Log("Standard Video Packet");
                if (networkTexture)
                {
                    try
                    {
                        // LoadImage resizes tempChunk to the decoded image. If that size differs
                        // from the local chunkSize, the SetPixels call throws and the catch drops
                        // the chunk. A chunk with an offset outside the texture is dropped as
                        // well. tempChunk must have been created by PreVideo.
                        tempChunk.LoadImage(data);
                        Color[] remoteColorsOut = tempChunk.GetPixels();
                        if(x < networkTexture.width && y < networkTexture.height)
                        {
                            networkTexture.SetPixels(x, y, chunkSize, chunkSize, remoteColorsOut, 0);
                        }
                    }
                    catch
                    {
                        Debug.Log("Buffer size mismatch due to video quality settings.");
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Each preset sets chunkSize equal to the image size, so every frame goes out as one
    /// whole-image packet. It should be called before PreVideo rebuilds its buffers; an unlisted
    /// value leaves the settings unchanged.
    /// </summary>
    public static void SetVideoQuality(VideoQuality videoQuality)
    {
        switch (videoQuality)
        {
            case VideoQuality.low:
                requestedWidth = 64;
                requestedHeight = 64;
                chunkSize = 64;
                chunksPerFrame = 1;
                packetsPerFrame = 1;
                pixelDeltaMagnitude = 0.0005f;
                break;
            case VideoQuality.mid:
                requestedWidth = 128;
                requestedHeight = 128;
                chunkSize = 128;
                chunksPerFrame = 1;
                packetsPerFrame = 1;
                pixelDeltaMagnitude = 0.0002f;
                break;
            case VideoQuality.high:
                requestedWidth = 256;
                requestedHeight = 256;
                chunkSize = 256;
                chunksPerFrame = 1;
                packetsPerFrame = 1;
                pixelDeltaMagnitude = 0.0002f;
                break;
            case VideoQuality.super:
                requestedWidth = 512;
                requestedHeight = 512;
                chunkSize = 512;
                chunksPerFrame = 1;
                packetsPerFrame = 1;
                pixelDeltaMagnitude = 0.0002f;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The frequency sets the length and rate of the clips created in AddAudio and InitMicrophone,
    /// so it should be set before AddAudio.
    /// </summary>
    public static void SetAudioQuality(AudioQuality audioQuality)
    {
        switch (audioQuality)
        {
            case AudioQuality.low:
                audioFrequency = 5000;
                audioPacketSize = 5000;
                break;
            case AudioQuality.high:
                audioFrequency = 8000;
                audioPacketSize = 8000;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// low selects PNG encoding for outgoing frames and chunks, and high selects JPG.
    /// </summary>
    public static void SetCompression(Compression compression)
    {
        switch (compression)
        {
            case Compression.low:
                pngCompression = true;
                break;
            case Compression.high:
                pngCompression = false;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// ToAudio reads this setting for each remote packet to decide whether to suppress local
    /// microphone audio.
    /// </summary>
    public static void SetEchoCancellation(EchoCancellation pEchoCancellation)
    {
        echoCancellation = pEchoCancellation;
    }
}
