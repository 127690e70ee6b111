using System.Collections;
using Assets.VideoChat;
using OpenCVForUnity;
using UnityEngine;

namespace FaceTrackerExample
{
    /// <summary>
    /// On the menu, shows the instruction text only while no face is found in the camera picture:
    /// as in the fight, a face needs every point the face mesh uses.
    /// </summary>
    public class FindFaceOnMenu : MonoBehaviour
    {
        public static FindFaceOnMenu singleton;

        public void Awake()
        {
            singleton = this;
        }

        /// <summary>
        /// Called again once the camera is allowed.
        /// </summary>
        public void Start()
        {
            if (FFLWebCamera.singleton.HasPermission)
            {
                StopAllCoroutines();
                StartCoroutine(IEnumTrack());
            }
        }

        private IEnumerator IEnumTrack()
        {
            var instructionText = transform.Find("InstructionText").gameObject;
            while (true)
            {
                instructionText.SetActive(FaceTracker.Track(FFLWebCamera.singleton.GetFinalTexture2D()).Length < PointStabilization.correct.Count);
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
}
