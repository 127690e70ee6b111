/*
 * Shows a short "bam" sprite effect at a fist. BamController plays the punch sound and creates a
 * Bam under the fist so that it starts at the fist's position. Bam then detaches, picks a random
 * sprite, and over half a second drifts up, shrinks and fades out.
 */
using Assets.OBVOVAN.Scripts.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.FFL.Scripts
{
    public class Bam : MonoBehaviour
    {
        public List<Sprite> listSprites;

        public SpriteRenderer spriteRenderer;

        public bool isLocal;

        public void Reset()
        {

            // Remote effects go to layer 9 and local ones to layer 10; both the root and the
            // sprite object are set.
            if (!isLocal)
            {
                gameObject.layer = 9;
                spriteRenderer.gameObject.layer = 9;
            }
            else
            {
                gameObject.layer = 10;
                spriteRenderer.gameObject.layer = 10;
            }

            // Unparenting keeps the world position taken from the fist, so the effect no longer
            // follows the fist afterwards.
            gameObject.transform.parent = null;
            // listSprites must not be empty.
            spriteRenderer.sprite = listSprites[UnityEngine.Random.Range(0, listSprites.Count)];
            spriteRenderer.gameObject.transform.localScale = Vector3.one * FaceTrackerExample.GlobalParams.sizeBam;
            StartCoroutine(IEnumMoveBam());
        }

        public System.Collections.IEnumerator IEnumMoveBam()
        {

            Vector3 startPosition = transform.position;
            // The target lies 50 units higher and up to 50 units to the left or right.
            Vector3 finalPosition =
                startPosition +
                Vector3.up * 50 +
                new Vector3(UnityEngine.Random.Range(-50f, 50f), 0, 0);

            Vector3 startScale = transform.localScale;
            Vector3 finalScale = startScale * 0.7f;

            Color startColor = spriteRenderer.color;
            Color finalColor = new Color(1, 1, 1, 0);

            float time = 0;
            float timeFly = 0.5f;
            while (time < timeFly)
            {
                time += Time.deltaTime;
                float t = time / timeFly;
                // Position and scale follow sqrt(t), which is fast at first and then slows, while
                // alpha follows t², so it stays visible for most of the flight; at t=0.5 the
                // motion is about 71% done but alpha has dropped only 25%.
                gameObject.transform.localPosition = Vector3.Slerp(startPosition, finalPosition, Mathf.Sqrt(t));
                gameObject.transform.localScale = Vector3.Slerp(startScale, finalScale, Mathf.Sqrt(t));
                spriteRenderer.color = new Color(1,1,1, Mathf.Lerp(startColor.a, finalColor.a, t*t));
                yield return null;
            }

            // Snaps to the exact end values, since time on the last frame rarely lands on exactly
            // timeFly.
            spriteRenderer.color = new Color(1, 1, 1, finalColor.a);
            gameObject.transform.localPosition = finalPosition;
            gameObject.transform.localScale = finalScale;
            yield return null;
        }
    }

    public class BamController : MonoBehaviour
    {

        /// <summary>
        /// Set in Awake to the most recently awakened instance; other code reaches it as
        /// BamController.inst.
        /// </summary>
        public static BamController inst;

        public Bam prefabBum;

        public void Awake()
        {
            inst = this;
        }

        public void GoBum(Vector3 v3, bool isLocal, Fist fist)
        {
            Assets.OBVOVAN.Scripts.Audio.FFLGlobalAudio.inst.PlayPunch();
            InstBum(v3, isLocal, fist);
        }

        public void InstBum(Vector3 v3, bool isLocal, Fist fist)
        {
            var bam = GameObject.Instantiate(prefabBum);
            bam.transform.parent = fist.transform;
            bam.transform.localPosition = Vector3.zero;
            // isLocal must be set before Reset, which reads it to pick the layer.
            bam.isLocal = isLocal;
            bam.Reset();
        }
    }
}
