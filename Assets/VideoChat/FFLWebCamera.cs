/*
 * Owns the camera and microphone and turns each camera frame into a small square texture. Awake
 * keeps one instance alive across scenes. Half a second after Start, WaitInit picks a camera by
 * platform through the deviceIndex setter and starts a loop calling SetFinalTexture2D every
 * GlobalParams.timeSend seconds. SetFinalTexture2D samples the playing camera into finalTexture
 * according to its rotation angle, blacks out the side bands and sets isCanSend. CorrectLoudness
 * records two seconds of audio and stores a threshold in FFLAudioChatDLL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FaceTrackerExample;
using UnityEngine;

namespace Assets.VideoChat
{
	public class FFLWebCamera : MonoBehaviour
	{
		public static FFLWebCamera singleton;

		public List<WebCamDevice> webCamDevices;

		public WebCamTexture[] webCamTextures;

		public WebCamTexture webCamTexture;

		public int _deviceIndex;

		[HideInInspector]
		public int w = 320;

		[HideInInspector]
		public int h = 240;
		
		public Texture2D finalTexture;

		public static bool isCanSend;
		
		public AudioClip audClipForCorrect;

		private int notPlayingCount;

		public bool HasPermission { get; set; }

		public void CorrectLoudness()
		{
			ResetMicro();
			StartCoroutine(IEnumCorrect());
		}

		/// <summary>
		/// Sums the absolute sample values and divides by contInSec, then scales by 1.5; a sum of
		/// 200 with contInSec of 100 gives 3.
		/// </summary>
		public IEnumerator IEnumCorrect()
		{
			yield return new WaitForSeconds(2f);
			float[] samples = new float[FFLAudioChatDLL.frequency * 2];
			audClipForCorrect.GetData(samples, 0);
			float loudness = 0f;
			foreach (float sample in samples)
			{
				if (sample > 0f)
				{
					loudness += sample;
				}
				else
				{
					loudness -= sample;
				}
			}
			Debug.Log("correctLoudness= " + loudness / FFLAudioChatDLL.contInSec);
			FFLAudioChatDLL.correctLodness = loudness / FFLAudioChatDLL.contInSec;
			FFLAudioChatDLL.correctLodness *= 1.5f;
		}
		
		public void ResetMicro()
		{
			audClipForCorrect = Microphone.Start(null, true, 2, FFLAudioChatDLL.frequency);
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				iPhoneSpeaker.ForceToSpeaker();
			}
		}

		public void Awake()
		{
			// A later instance destroys its own object, so the first one keeps the camera and
			// microphone.
			if (singleton != null)
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
			singleton = this;
			UnityEngine.Object.DontDestroyOnLoad(singleton.gameObject);
		}

		public void Start()
		{
			Microphone.Start(null, true, 1, 4000);
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				iPhoneSpeaker.ForceToSpeaker();
			}
			w = 320;  
			h = 240;  
			StartCoroutine(WaitInit());
		}

		public int deviceIndex
		{
			get
			{
				return _deviceIndex;
			}
			set
			{
				// Does nothing when no camera exists; an index past the list falls back to 0, so
				// the 1 chosen on Android or iPhone picks camera 0 on a single-camera device.
				if (WebCamTexture.devices.Length > 0)
				{
					_deviceIndex = ((value < WebCamTexture.devices.Length) ? value : 0);
					if (webCamDevices == null)
					{
						webCamDevices = new List<WebCamDevice>();
					}
					// Only devices not yet listed are added, so repeated sets keep the earlier
					// order.
					for (int i = 0; i < WebCamTexture.devices.Length; i++)
					{
						if (!webCamDevices.Contains(WebCamTexture.devices[i]))
						{
							webCamDevices.Add(WebCamTexture.devices[i]);
						}
					}
					// Each set stops the playing texture and builds new w by h textures for the
					// devices; only the chosen one plays.
					webCamTextures = new WebCamTexture[webCamDevices.Count];
					if (webCamTexture != null)
					{
						webCamTexture.Stop();
					}
					for (int j = 0; j < webCamTextures.Length; j++)
					{
						if (webCamTextures[j] == null)
						{
							webCamTextures[j] = new WebCamTexture(webCamDevices[j].name, w, h);
						}
					}
					webCamTexture = webCamTextures[_deviceIndex];
					webCamTexture.Play();
				}
			}
		}

		public WebCamTexture GetWebCamTexture()
		{
			return webCamTexture;
		}

		/// <summary>
		/// Returns 1 rather than 0 before a camera exists, so dividing by the size stays finite.
		/// </summary>
		public int GetWidth()
		{
			if (webCamTexture == null)
			{
				return 1;
			}
			return webCamTexture.width;
		}

		public int GetHeight()
		{
			if (webCamTexture == null)
			{
				return 1;
			}
			return webCamTexture.height;
		}

		public Texture2D GetFinalTexture2D()
		{
			if (finalTexture == null)
			{
				return new Texture2D(FFLVideoChatDLL.requestedWidth, FFLVideoChatDLL.requestedHeight, TextureFormat.RGBA32, mipChain: false);
			}
			return finalTexture;
		}

		public IEnumerator IEnumSetSetFinalTexture2D()
		{
			while (true)
			{
				SetFinalTexture2D();
				yield return new WaitForSeconds(GlobalParams.timeSend);
			}
		}

		public void SetFinalTexture2D()
		{
			// Nothing is sampled until HasPermission is set to true.
			if (!HasPermission)
			{
				return;
			}
			if (webCamTexture == null)
			{
				return;
			}
			if (!webCamTexture.isPlaying)
			{
				webCamTexture.Play();
				if (!webCamTexture.isPlaying)
				{
					// The count is tested before it increments, so the message prints on the 1st,
					// 21st, 41st failed attempt and so on.
					if (notPlayingCount++ % 20 == 0)
					{
						print("webcam texture not playing");
					}
					return;
				}
			}

			// Only a change of width triggers a rebuild.
			if (finalTexture != null && finalTexture.width != FFLVideoChatDLL.requestedWidth)
			{
				UnityEngine.Object.Destroy(finalTexture);
				finalTexture = null;
			}
			if (finalTexture == null)
			{
				finalTexture = new Texture2D(FFLVideoChatDLL.requestedWidth, FFLVideoChatDLL.requestedHeight, TextureFormat.RGBA32, mipChain: false);
			}
			// Source pixels per output pixel: 320 into 128 gives 2.5, and 240 into 128 gives
			// 1.875.
			float stepX = (float)webCamTexture.width / FFLVideoChatDLL.requestedWidth;
			float stepY = (float)webCamTexture.height / FFLVideoChatDLL.requestedHeight;

			int x = (int) (webCamTexture.width * 0.5f);
			int y = ((int) (webCamTexture.height * 0.5f));
			int column = 0;
			int row = 0;
			// Output width of each side band outside a centred square: (320 - 240) / 2 / 320 * 128
			// = 16.
			int bandWidth = (int)((webCamTexture.width - webCamTexture.height) * 0.5f / webCamTexture.width * finalTexture.width);

			switch (webCamTexture.videoRotationAngle)
			{
			// The whole frame is sampled and written mirrored left to right.
			case 0:
			case 180: 
				for (float sourceX = 0f; sourceX < webCamTexture.width; sourceX += stepX)
				{
					row = 0;
					for (float sourceY = 0f; sourceY < webCamTexture.height; sourceY += stepY)
					{
						finalTexture.SetPixel(finalTexture.width - 1 - column, row, webCamTexture.GetPixel((int)sourceX, (int)sourceY));
						row++;
					}
					column++;
				}
				break;
			// Reads a centred square as wide as the frame is high (x 40 to 280 for 320 by 240).
			// Each source row becomes an output column from bandWidth on, flipped on both axes.
			case 90:
			{ 
				column = bandWidth;
				for (float sourceY = (int)(y - webCamTexture.height * 0.5f); sourceY < (int)(y + webCamTexture.height * 0.5f); sourceY += stepX)
				{
					row = 0;
					for (float sourceX = (int)(x - webCamTexture.height * 0.5f); sourceX < (int)(x + webCamTexture.height * 0.5f); sourceX += stepY)
					{
						finalTexture.SetPixel(finalTexture.width - 1 - column, finalTexture.height - 1 - row, webCamTexture.GetPixel((int)sourceX, (int)sourceY));
						row++;
					}
					column++;
				}
				break;
			}
			// Same square and row-to-column turn as 90, without the flip; any other angle writes
			// no pixels, so the last frame remains apart from the bands.
			case 270:
			{
				column = bandWidth;
				for (float sourceY = (int)(y - webCamTexture.height * 0.5f); sourceY < (int)(y + webCamTexture.height * 0.5f); sourceY += stepX)
				{
					row = 0;
					for (float sourceX = (int)(x - webCamTexture.height * 0.5f); sourceX < (int)(x + webCamTexture.height * 0.5f); sourceX += stepY)
					{
						finalTexture.SetPixel(column, row, webCamTexture.GetPixel((int)sourceX, (int)sourceY));
						row++;
					}
					column++;
				}
				break;
			}

			}

			// Paints bandWidth columns black at each edge.
			column = bandWidth;
			for (int k = 0; k < column; k++)
			{
				for (int l = 0; l < finalTexture.height; l++)
				{
					finalTexture.SetPixel(k, l, Color.black);
				}
			}
			for (int m = finalTexture.width - column; m < finalTexture.width; m++)
			{
				for (int n = 0; n < finalTexture.height; n++)
				{
					finalTexture.SetPixel(m, n, Color.black);
				}
			}
			finalTexture.Apply();
			isCanSend = true;
		}

		/// <summary>
		/// Chooses camera 0 on Windows and 1 on Android and iPhone; other platforms choose none, so
		/// SetFinalTexture2D returns early, but the loop still starts.
		/// </summary>
		public IEnumerator WaitInit()
		{
			yield return new WaitForSeconds(0.5f);
			if (Application.platform == RuntimePlatform.WindowsEditor)
			{
				Debug.Log("FFL Application.platform == RuntimePlatform.WindowsEditor");
				deviceIndex = 0;
			}
			if (Application.platform == RuntimePlatform.WindowsPlayer)
			{
				deviceIndex = 0;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				Debug.Log("FFL Application.platform == RuntimePlatform.Android");
				deviceIndex = 1;
			}
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				Debug.Log("FFL Application.platform == RuntimePlatform.IPhonePlayer");
				deviceIndex = 1;
			}
			StartCoroutine(IEnumSetSetFinalTexture2D());
		}
	}
}
