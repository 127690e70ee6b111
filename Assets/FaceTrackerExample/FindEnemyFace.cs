using UnityEngine;

namespace FaceTrackerExample
{
    /// <summary>
    /// Keeps the opponent's face box from the received video, for the punches thrown at it.
    /// </summary>
    public class FindEnemyFace : MonoBehaviour
    {
        public static FindEnemyFace inst;

        public Camera textureCameraEnemy;

        /// <summary>
        /// The opponent's video; its scale is the picture's size in the units the punches use.
        /// </summary>
        public Transform enemyVideo;

        private MinMaxXY _minMaxXY;

        private bool _isFaceShown;

        public void Awake()
        {
            inst = this;
        }

        public void Start()
        {
            FindObjectOfType<PunchSpawner>().SetEnemyStartPos(enemyVideo.localScale);
        }

        public void SetEnemyFace(MinMaxXY minMaxXY, bool isCanShowEnemyFace)
        {
            _minMaxXY = minMaxXY;
            _isFaceShown = isCanShowEnemyFace;
        }

        /// <summary>
        /// The points come scaled by 100, as FFLFace sends them.
        /// </summary>
        public void SetEnemyFace(short[] pointXFace, short[] pointYFace, bool isCanShowEnemyFace)
        {
            int maxX = 0, maxY = 0, minX = 0, minY = 0;
            for (int i = 1; i < pointXFace.Length; i++)
            {
                maxX = pointXFace[i] > pointXFace[maxX] ? i : maxX;
                minX = pointXFace[i] < pointXFace[minX] ? i : minX;
                maxY = pointYFace[i] > pointYFace[maxY] ? i : maxY;
                minY = pointYFace[i] < pointYFace[minY] ? i : minY;
            }
            SetEnemyFace(new MinMaxXY
            {
                maxXx = pointXFace[maxX] / 100, maxXy = pointYFace[maxX] / 100,
                maxYx = pointXFace[maxY] / 100, maxYy = pointYFace[maxY] / 100,
                minXx = pointXFace[minX] / 100, minXy = pointYFace[minX] / 100,
                minYx = pointXFace[minY] / 100, minYy = pointYFace[minY] / 100
            }, isCanShowEnemyFace);
        }

        /// <summary>
        /// The box is scaled as FFLFace scales its own: the video size over the picture size, pushed
        /// out by 10%.
        /// </summary>
        public bool CheckEnemyFace(Vector3 v3)
        {
            float scaleX = enemyVideo.localScale.x / FFLVideoChatDLL.requestedWidth * 1.1f;
            float scaleY = enemyVideo.localScale.y / FFLVideoChatDLL.requestedHeight * 1.1f;
            return _isFaceShown && v3.y < _minMaxXY.maxYy * scaleY && v3.y > _minMaxXY.minYy * scaleY && v3.x < _minMaxXY.maxXx * scaleX && v3.x > _minMaxXY.minXx * scaleX;
        }
    }
}
