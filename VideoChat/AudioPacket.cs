/// <summary>
/// Samples for the output clip from position on: LZF-compressed float bytes, or 4 bytes for
/// length samples of silence.
/// </summary>
public class AudioPacket
{
    public int position;
    public int length;
    public byte[] data;
    public double timestamp;

    public AudioPacket(int position, int length, byte[] data, double timestamp)
    {
        this.position = position;
        this.length = length;
        this.data = data;
        this.timestamp = timestamp;
    }
}
