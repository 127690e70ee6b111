/// <summary>
/// One piece of video: a picture square at (x, y), or a control packet told apart by its length
/// (1 refresh, 2 prime with the size in x and y, 3 confirm).
/// </summary>
public class VideoPacket
{
    public int x;
    public int y;
    public byte[] data;
    public double timestamp;

    public VideoPacket(int x, int y, byte[] data, double timestamp)
    {
        this.x = x;
        this.y = y;
        this.data = data;
        this.timestamp = timestamp;
    }
}
