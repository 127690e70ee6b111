// Stand-in for OpenCVForUnity's Point.
namespace OpenCVForUnity
{
    public class Point
    {
        public double x;
        public double y;

        /// <summary>
        /// Only this constructor exists in this stub; OpenCVForUnity's Point also has a
        /// parameterless one and one taking a double array.
        /// </summary>
        public Point(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
