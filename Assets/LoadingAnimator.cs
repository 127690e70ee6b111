/*
 * Drives a loading spinner. Each enable scales the loader in over 0.1 s and then rotates it. If a
 * caption is set, it also counts whole seconds in a static counter that every instance shares and
 * ResetTime zeroes.
 */
using Assets.OBVOVAN.Scripts.Audio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingAnimator : MonoBehaviour
{
    public static int timeForFirstScene;
    public RectTransform loader;
    public Text timeCaption;

    public void OnEnable()
    {
        StartCoroutine(AnimateLoader());
        if (timeCaption)
        {
            StartCoroutine(Timer());
        }
    }

    private IEnumerator AnimateLoader()
    {
        loader.localScale = Vector2.zero;

        float time = 0f;
        while (time < 0.1f)
        {
            loader.localScale =Vector2.Lerp(Vector2.zero, Vector2.one, time / 0.1f);
            time += Time.deltaTime;
            yield return null;

        }
        loader.localScale = Vector2.one;
        while (true)
        {
            // A turn of -5 degrees every 0.05 s is about 100 degrees per second.
            loader.Rotate(0, 0, -5);
            yield return new WaitForSeconds(0.05f);
        }

    }

    public static void ResetTime()
    {
        timeForFirstScene = 0;
    }

    private IEnumerator Timer()
    {
        while (true)
        {
            // The caption is shown before the increment, so right after a reset it reads 0 sec.
            // The counter keeps its value across enables.
            timeCaption.text = timeForFirstScene.ToString() + " sec";
            timeForFirstScene++;
            yield return new WaitForSeconds(1f);
        }
    }
}
