/*
 * Once per second, shows how many times the static count was raised since the last display, then
 * zeroes it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FPSUnet : MonoBehaviour
{
    public Text tempText;
    /// <summary>
    /// Static, so every instance shares this counter and each display loop resets it.
    /// </summary>
    public static int count = 0;

    float frequency = 1f;

    void OnEnable()
    {
        StartCoroutine(FPS_IE());
    }

    IEnumerator FPS_IE()
    {
       
           
            while (true)
            {
                yield return new WaitForSeconds(frequency);

            if (tempText)
            {
                tempText.text = string.Empty + count;
            }
            count = 0;
        }
        }

       
    }
