using Assets.OBVOVAN.Scripts.Audio;
using Assets.VideoChat;
using UnityEngine;

/// <summary>
/// Voice chat: records the microphone in chunks, sends the loud ones while push-to-talk is held,
/// and plays what the opponent sends.
/// </summary>
public class FFLAudioChatDLL : MonoBehaviour
{
    public static FFLAudioChatDLL Instance;

    public static int frequency = 8000;

    /// <summary>
    /// Chunks a second.
    /// </summary>
    public static int contInSec = 10;

    /// <summary>
    /// A chunk whose summed loudness is above this is sent; set by FFLWebCamera.CorrectLoudness.
    /// </summary>
    public static float correctLodness;

    /// <summary>
    /// Bytes in one piece of a sent chunk.
    /// </summary>
    public int pieceSize = 1000;

    public AudioSource audioSource;

    private AudioClip _microphone;
    private int _readPosition;
    private int _bigBlockNumber;
    private int _receivingBlock = -1;
    private byte[] _received = new byte[0];

    public void Awake()
    {
        Instance = this;
        audioSource = GetComponent<AudioSource>();
    }

    public void Start()
    {
        _microphone = Microphone.Start(null, true, 1, frequency);
    }

    public void Update()
    {
        int chunk = frequency / contInSec;
        int position = Microphone.GetPosition(null);
        while ((position - _readPosition + _microphone.samples) % _microphone.samples >= chunk)
        {
            var samples = new float[chunk];
            _microphone.GetData(samples, _readPosition);
            _readPosition = (_readPosition + chunk) % _microphone.samples;
            if (PushToTalk.isPlayerSay && Loudness(samples) > correctLodness)
            {
                Send(samples);
            }
        }
    }

    private static float Loudness(float[] samples)
    {
        float sum = 0f;
        foreach (var sample in samples)
        {
            sum += Mathf.Abs(sample);
        }
        return sum;
    }

    private void Send(float[] samples)
    {
        var bytes = ByteConvertor.ToByte(samples);
        for (int offset = 0, little = 0; offset < bytes.Length; offset += pieceSize, little++)
        {
            var piece = new byte[Mathf.Min(pieceSize, bytes.Length - offset)];
            System.Array.Copy(bytes, offset, piece, 0, piece.Length);
            PhotonVideoStreamer.Instance.SendAudioPacket(piece, offset + pieceSize >= bytes.Length, little, _bigBlockNumber);
        }
        _bigBlockNumber++;
    }

    /// <summary>
    /// Joins the pieces of one block and plays the block when its last piece comes.
    /// </summary>
    public void ReceiveAudio(byte[] sample, bool isLast, int littleBlockNumber, int bigBlockNumber)
    {
        if (bigBlockNumber != _receivingBlock || littleBlockNumber == 0)
        {
            _receivingBlock = bigBlockNumber;
            _received = new byte[0];
        }
        _received = ByteConvertor.MergeByte(_received, sample);
        if (isLast)
        {
            var samples = ByteConvertor.ToFloat(_received);
            var clip = AudioClip.Create("Voice", samples.Length, 1, frequency, false);
            clip.SetData(samples, 0);
            audioSource.clip = clip;
            audioSource.Play();
        }
    }
}
