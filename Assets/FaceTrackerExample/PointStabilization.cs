using System.Collections.Generic;
using OpenCVForUnity;

namespace FaceTrackerExample
{
    /// <summary>
    /// Smooths the tracked face points: each new frame moves a point only part of the way.
    /// </summary>
    public class PointStabilization
    {
        /// <summary>
        /// The tracked point that drives each vertex of the face mesh.
        /// </summary>
        public static List<int> correct = new List<int>();

        public float factor = 0.5f;

        private Point[] _points = new Point[0];

        static PointStabilization()
        {
            for (int i = 0; i < 96; i++)
            {
                correct.Add(i);
            }
        }

        public void AddPoints(Point[] points)
        {
            if (_points.Length != points.Length)
            {
                _points = new Point[points.Length];
                for (int i = 0; i < points.Length; i++)
                {
                    _points[i] = new Point(points[i].x, points[i].y);
                }
                return;
            }
            for (int i = 0; i < points.Length; i++)
            {
                _points[i].x += (points[i].x - _points[i].x) * factor;
                _points[i].y += (points[i].y - _points[i].y) * factor;
            }
        }

        public Point GetPoint(int i)
        {
            return _points[i];
        }
    }
}
