using System;
using System.Collections;
using System.Collections.Generic;
using FaceTrackerExample;
using UnityEngine;

namespace Assets.VideoChat
{
	/// <summary>
	/// Persistent webcam and microphone owner. It keeps a cropped, rotated square copy of the
	/// camera frame in finalTexture for sending.
	/// </summary>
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

		private int i;

		public bool HasPermission { get; set; }

		public void CorrectLoudness()
		{
			ResetMicro();
			StartCoroutine(IEnumCorrect());
		}

		/// <summary>
		/// Sums the absolute sample values from the 2 s recording, then divides by contInSec and
		/// scales by 1.5 to get the loudness threshold.
		/// </summary>
		public IEnumerator IEnumCorrect()
		{
			yield return new WaitForSeconds(2f);
			float[] sampless = new float[FFLAudioChatDLL.frequency * 2];
			audClipForCorrect.GetData(sampless, 0);
			float num = 0f;
			foreach (float num2 in sampless)
			{
				if (num2 > 0f)
				{
					num += num2;
				}
				else
				{
					num -= num2;
				}
			}
			Debug.Log("correctLoudness= " + num / FFLAudioChatDLL.contInSec);
			FFLAudioChatDLL.correctLodness = num / FFLAudioChatDLL.contInSec;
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
			// Only the first instance survives across scene loads, and later copies destroy
			// themselves.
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
			AudioClip audioClip = Microphone.Start(null, true, 1, 4000);
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				iPhoneSpeaker.ForceToSpeaker();
			}
			w = 320;  
			h = 240;  
			StartCoroutine(WaitInit());
		}

		/// <summary>
		/// The setter restarts capture on the chosen device and falls back to device 0 when the
		/// index is out of range. With no devices it does nothing.
		/// </summary>
		public int deviceIndex
		{
			get
			{
				return _deviceIndex;
			}
			set
			{
				if (WebCamTexture.devices.Length > 0)
				{
					_deviceIndex = ((value < WebCamTexture.devices.Length) ? value : 0);
					if (webCamDevices == null)
					{
						webCamDevices = new List<WebCamDevice>();
					}
					for (int i = 0; i < WebCamTexture.devices.Length; i++)
					{
						if (!webCamDevices.Contains(WebCamTexture.devices[i]))
						{
							webCamDevices.Add(WebCamTexture.devices[i]);
						}
					}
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

		/// <summary>
		/// Samples the webcam into a requestedWidth by requestedHeight texture using steps of
		/// source size divided by target size. For example, 320 / 128 gives 2.5.
		/// </summary>
		public void SetFinalTexture2D()
		{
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
					if (i++ % 20 == 0)
					{
						print("webcam texture not playing");
					}
					return;
				}
			}

			// The texture is rebuilt when the requested width changes, since the sampling steps
			// depend on it.
			if (finalTexture != null && finalTexture.width != FFLVideoChatDLL.requestedWidth)
			{
				UnityEngine.Object.Destroy(finalTexture);
				finalTexture = null;
			}
			if (finalTexture == null)
			{
				finalTexture = new Texture2D(FFLVideoChatDLL.requestedWidth, FFLVideoChatDLL.requestedHeight, TextureFormat.RGBA32, mipChain: false);
			}
			float num = (float)webCamTexture.width / (float)FFLVideoChatDLL.requestedWidth;
			float num2 = (float)webCamTexture.height / (float)FFLVideoChatDLL.requestedHeight;

			int x = (int) (webCamTexture.width * 0.5f);
			int y = ((int) (webCamTexture.height * 0.5f));
			int num3 = 0;
			int num4 = 0;
			// Width of each black side band. For a 320x240 source and a 128-wide target, (80 * 0.5
			// / 320) * 128 gives 16 pixels per side.
			int num5 = (int)((float)(webCamTexture.width - webCamTexture.height) * 0.5f / (float)webCamTexture.width * (float)finalTexture.width);

			switch (webCamTexture.videoRotationAngle)
			{
			case 0:
			case 180: 
				for (float num7 = 0f; num7 < (float)webCamTexture.width; num7 += num)
				{
					num4 = 0;
					for (float num8 = 0f; num8 < (float)webCamTexture.height; num8 += num2)
					{
						finalTexture.SetPixel(finalTexture.width - 1 - num3, num4, webCamTexture.GetPixel((int)num7, (int)num8));
						num4++;
					}
					num3++;
				}
				break;
			case 90:
			{ 
				// For 90 and 270 only a centred height by height square of the source is sampled.
				// Columns start after the left band so the square image sits between the bars.
				num3 = num5;
				for (float num9 = (int)((float)y - (float)webCamTexture.height * 0.5f); num9 < (float)((int)((float)y + (float)webCamTexture.height * 0.5f)); num9 += num)
				{
					num4 = 0;
					for (float num10 = (int)((float)x - (float)webCamTexture.height * 0.5f); num10 < (float)((int)((float)x + (float)webCamTexture.height * 0.5f)); num10 += num2)
					{
						finalTexture.SetPixel(finalTexture.width - 1 - num3, finalTexture.height - 1 - num4, webCamTexture.GetPixel((int)num10, (int)num9));
						num4++;
					}
					num3++;
				}
				break;
			}
			case 270:
			{
				num3 = num5;
				for (float num11 = (int)((float)y - (float)webCamTexture.height * 0.5f); num11 < (float)((int)((float)y + (float)webCamTexture.height * 0.5f)); num11 += num)
				{
					num4 = 0;
					for (float num12 = (int)((float)x - (float)webCamTexture.height * 0.5f); num12 < (float)((int)((float)x + (float)webCamTexture.height * 0.5f)); num12 += num2)
					{
						finalTexture.SetPixel(num3, num4, webCamTexture.GetPixel((int)num12, (int)num11));
						num4++;
					}
					num3++;
				}
				break;
			}

			}

			// Blacks out both side bands after sampling, covering any pixels written there.
			num3 = num5;
			for (int k = 0; k < num3; k++)
			{
				for (int l = 0; l < finalTexture.height; l++)
				{
					finalTexture.SetPixel(k, l, Color.black);
				}
			}
			for (int m = finalTexture.width - num3; m < finalTexture.width; m++)
			{
				for (int n = 0; n < finalTexture.height; n++)
				{
					finalTexture.SetPixel(m, n, Color.black);
				}
			}
			finalTexture.Apply();
			isCanSend = true;
		}

		public IEnumerator WaitInit()
		{
			yield return new WaitForSeconds(0.5f);
			// Desktop uses the first camera. Android and iOS ask for index 1, which falls back to
			// 0 when only one device exists.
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
