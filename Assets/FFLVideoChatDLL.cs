/*
 * Turns the local camera frame into an outgoing packet and shows received frames on a renderer.
 * FromVideo takes the square frame from FFLWebCamera and JPEG-encodes it. It wraps the result with
 * FFLFace's face extremes and visibility flag into videoPacket, which a caller then sends. ToVideo
 * decodes received bytes into a reused staging texture, copies the pixels into networkTexture and
 * binds that to vcObject's material. Start must run before either method, because it looks up the
 * FFLFace and the renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FaceTrackerExample;
using Assets.VideoChat;

public class FFLVideoChatDLL : MonoBehaviour
{
	public static FFLVideoChatDLL inst;

	public FFLFace _FFLFace;

	public GameObject vcObject;

	public Renderer vcObjectRenderer;

	public Material cameraView;

	public static float acousticDelay = 1.1f;

	public static int colorBytes = 3;

	/// <summary>
	/// Size of the staging and network textures in ToVideo and of the texture FFLWebCamera samples
	/// into; a zero width or height makes ToVideo drop every frame.
	/// </summary>
	public static int requestedWidth = 128;

	public static int requestedHeight = 128;

	public bool noWebCam;

	public Shader shader;

	public WebCamTexture[] webCamTextures;

	public WebCamTexture tempWebCamTexture;

	public RenderTexture renderTexture;

	public Camera renderTextureCamera;

	public Texture2D networkTexture;

	public Texture2D tempChunk;

	public Texture2D tempImage;

	public bool flag;

	private byte[] _bytesToSend;

	public FFLVideoPacket videoPacket;

	/// <summary>
	/// Seconds since the last ToVideo call: Update adds each frame's delta time and ToVideo resets
	/// it, even for frames it then drops.
	/// </summary>
	public float timeBeetwinReciveFrame;

	public List<VideoPacket> receivedVideoPackets = new List<VideoPacket>();

	public DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public void Awake()
	{
		inst = this;
	}

	public void Start()
	{
		_FFLFace = UnityEngine.Object.FindObjectOfType<FFLFace>();
		vcObjectRenderer = vcObject.GetComponent<Renderer>();
	}

	public void Update()
	{
		timeBeetwinReciveFrame += Time.deltaTime;
	}

	/// <summary>
	/// Milliseconds since the Unix epoch in UTC, kept as a double with fractions; one second after
	/// the epoch gives 1000.
	/// </summary>
	public double CurrentTimestamp()
	{
		return (DateTime.UtcNow - epochStart).TotalMilliseconds;
	}

	public void FromVideo()
	{
		// Until FFLWebCamera has built its first frame, GetFinalTexture2D hands back a new blank
		// texture, so early packets carry a blank image.
		if (!(FFLWebCamera.singleton.GetFinalTexture2D() == null))
		{
			tempImage = FFLWebCamera.singleton.GetFinalTexture2D();
			_bytesToSend = tempImage.EncodeToJPG();
			// Replaces the previous packet; callers read videoPacket right after this call, as
			// FFLVideoChatUnet.SendVideoFrame does.
			videoPacket = new FFLVideoPacket(_bytesToSend, _FFLFace._minMaxXY, _FFLFace.GetIsCanShow());
		}
	}

	public void ToVideo(byte[] data)
	{
		timeBeetwinReciveFrame = 0f;
		if (data == null || 0 == requestedWidth || 0 == requestedHeight)
		{
			return;
		}
		if (!flag && data.Length > 100)
		{
			flag = true;
		}
		if (tempChunk == null)
		{
			tempChunk = new Texture2D(requestedWidth, requestedHeight, TextureFormat.RGB24, mipChain: false);
		}
		tempChunk.Apply(updateMipmaps: false, makeNoLongerReadable: false);
		// LoadImage decodes the bytes and resizes tempChunk to the image's own size, so the pixel
		// array may not match networkTexture.
		tempChunk.LoadImage(data);
		Color[] pixels = tempChunk.GetPixels();
		if (networkTexture == null)
		{
			networkTexture = new Texture2D(requestedWidth, requestedHeight, TextureFormat.RGB24, mipChain: false);
		}
		try
		{
			// A size mismatch makes SetPixels throw; the catch logs the message and the frame is
			// not shown.
			networkTexture.SetPixels(pixels);
			networkTexture.Apply(updateMipmaps: false, makeNoLongerReadable: false);
			vcObjectRenderer.material.SetTexture("_MainTex", networkTexture);
		}
		catch (Exception ex)
		{
			print(ex.Message);
		}
	}
}
