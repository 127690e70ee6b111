/*
 * When enabled, shows a fade panel, turns the menu image off and back on over one second, hides
 * the panel, then every 0.1 seconds puts the shared webcam texture onto the menu material, but
 * only while a final texture is available.
 */
using Assets.VideoChat;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FaceTrackerExample
{
    public class FaceOnMenu : MonoBehaviour
    {
        public Material faceMenuMaterial;
        public Image image; 

        public GameObject panelFade;

        /// <summary>
        /// Tick counter for the size log: it counts up to 101, then resets to 0 and logs, so about
        /// every 10.1 seconds at 0.1-second ticks.
        /// </summary>
        public int LL;
        public void OnEnable()
        {
            Debug.Log("FFL OnEnable");
            panelFade.SetActive(true);
            StartCoroutine(IEnumUpdateFace());
        }
        public IEnumerator IEnumUpdateFace()
        {
            Debug.Log("FFL IEnumUpdateFace");
            yield return new WaitForSeconds(.5f);
            Debug.Log("FFL image.enabled = false;");
            image.enabled = false;
            yield return new WaitForSeconds(.5f);
            Debug.Log("FFL image.enabled = true;");
            image.enabled = true;
            panelFade.SetActive(false);
            // Nothing breaks this loop.
            while (true)
            {
                if (FFLWebCamera.singleton.GetFinalTexture2D() != null)
                {
                    LL++;
                    if (LL > 100)
                    {
                        LL = 0;
                        Debug.Log("FFL FFLWebCamera.GetFinalTexture2D().w + h " + FFLWebCamera.singleton.GetFinalTexture2D().width + " " + FFLWebCamera.singleton.GetFinalTexture2D().height);
                    }
                    // The check above is on the final texture, but the material gets the webcam
                    // texture.
                    faceMenuMaterial.SetTexture("_MainTex", FFLWebCamera.singleton.GetWebCamTexture());
                }
                yield return new WaitForSeconds(.1f);
            }
        }
    }
}
