namespace FaceTrackerExample
{
    /// <summary>
    /// The face's outermost points: the ones with the highest and lowest x and y.
    /// </summary>
    public struct MinMaxXY
    {
        public int maxXx;
        public int maxXy;
        public int maxYx;
        public int maxYy;
        public int minXx;
        public int minXy;
        public int minYx;
        public int minYy;
    }
}
