/*
 * Measures frame rate every half second by counting frames against real elapsed time, and shows
 * the rounded result in an optional Text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FPS : MonoBehaviour
{
    public int FramesPerSec { get; protected set; }

    public Text tempText;

    float frequency = 0.5f;

    void OnEnable()
    {
        StartCoroutine(FPS_IE());
    }

    IEnumerator FPS_IE()
    {
        while (true)
        {
            int lastFrameCount = Time.frameCount;
            float lastTime = Time.realtimeSinceStartup;
            yield return new WaitForSeconds(frequency);

            // The span uses real time; for example, 30 frames over a measured 0.5 s gives 60.
            float timeSpan = Time.realtimeSinceStartup - lastTime;
            int frameCount = Time.frameCount - lastFrameCount;

            FramesPerSec = Mathf.RoundToInt(frameCount / timeSpan);

            if (tempText)
            {
                tempText.text = string.Empty + FramesPerSec;
            }
        }
    }
}
