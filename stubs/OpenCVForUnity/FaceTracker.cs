// Stand-in for face landmark tracking: reports the points of the FACE_POINTS file for any frame.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace OpenCVForUnity
{
    public static class FaceTracker
    {
        private static string _path;
        private static Point[] _points = new Point[0];

        /// <summary>The points of FACE_POINTS (an "x y" pair a line, in pixels) for any frame; none when unset or missing.</summary>
        public static Point[] Track(Texture2D frame)
        {
            string path = Environment.GetEnvironmentVariable("FACE_POINTS");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return new Point[0];
            }
            if (path != _path)
            {
                _points = File.ReadAllLines(path)
                    .Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                    .Where(pair => pair.Length >= 2)
                    .Select(pair => new Point(double.Parse(pair[0], CultureInfo.InvariantCulture), double.Parse(pair[1], CultureInfo.InvariantCulture)))
                    .ToArray();
                _path = path;
            }
            return _points.Select(p => new Point(p.x, p.y)).ToArray();
        }
    }
}
