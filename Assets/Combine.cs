/*
 * At start, blends four randomly chosen textures into the background's pixels, shows the 1024x1024
 * result on a RawImage and logs how long it took.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

public class Combine : MonoBehaviour
{
    public Texture2D[] textures;
    public Texture2D bg;
    public RawImage rI;

	void Start ()
    {
        Stopwatch sw = Stopwatch.StartNew();

        Color[] pix1 = bg.GetPixels();
        for (int k = 0; k < 4; k++)
        {
            // Each index is drawn on its own, so the same texture can be chosen more than once.
            int rIndex = Random.Range(0, textures.Length);
            UnityEngine.Debug.Log(rIndex);
            var t2d = textures[rIndex];
            Color[] pix2 = t2d.GetPixels();

            // Each pass averages the running result with the chosen texture, so after four passes
            // bg weighs 1/16 and the picks weigh 1/16, 1/8, 1/4 and 1/2; alpha keeps the larger
            // value.
            for (int i = 0; i < pix1.Length; i++)
            {
                var pr = (pix1[i].r + pix2[i].r) / 2;
                var pg = (pix1[i].g + pix2[i].g) / 2;
                var pb = (pix1[i].b + pix2[i].b) / 2;
                var pa = Mathf.Max(pix1[i].a, pix2[i].a);
                pix1[i] = new Color(pr, pg, pb,  pa);
            }
        }

        // SetPixels needs exactly 1024*1024 colours, so bg must have that size, and each texture
        // needs at least as many pixels because all arrays share one index.
        Texture2D result = new Texture2D(1024, 1024, TextureFormat.RGBA32, false);
        result.SetPixels(pix1);
        result.Apply();

        rI.texture = result;

        UnityEngine.Debug.Log(sw.Elapsed);
        UnityEngine.Debug.Log(sw.ElapsedTicks);
    }
}
