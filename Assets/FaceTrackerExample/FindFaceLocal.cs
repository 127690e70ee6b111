using Assets.VideoChat;
using OpenCVForUnity;
using UnityEngine;

namespace FaceTrackerExample
{
    /// <summary>
    /// Finds the player's face in the camera picture every frame and moves the face mesh to it.
    /// </summary>
    public class FindFaceLocal : MonoBehaviour
    {
        public Point[] pointsToOBVOVANFace = new Point[0];

        /// <summary>
        /// The local video; its scale is the picture's size in the units the punches use.
        /// </summary>
        public Transform localVideo;

        public void Start()
        {
            FFLFace.inst.SetPosFace(FFLVideoChatDLL.requestedWidth, FFLVideoChatDLL.requestedHeight, localVideo.localScale);
            FindObjectOfType<PunchSpawner>().SetLocalStartPos(localVideo.localScale);
        }

        /// <summary>
        /// A face counts as found only when the tracker gives every point the mesh needs.
        /// </summary>
        public void Update()
        {
            pointsToOBVOVANFace = FaceTracker.Track(FFLWebCamera.singleton.GetFinalTexture2D());
            bool isFound = pointsToOBVOVANFace.Length >= PointStabilization.correct.Count;
            FFLFace.inst.SetFace(isFound);
            if (isFound)
            {
                FFLFace.inst.pointStabilization.AddPoints(pointsToOBVOVANFace);
                FFLFace.inst.AfterUpdate();
            }
        }
    }
}
