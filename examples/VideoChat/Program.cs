/*
 * Feeds one picture and a WAV file through VideoChat's sending side every frame and hands each
 * outgoing packet straight to its receiving side, in place of a network. After 45 frames it saves
 * the received texture as a PNG and prints its mean difference from the input scaled to the same
 * size. It then writes the output clip's samples as a 16-bit mono WAV.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Loops a picture and a WAV file through VideoChat, as two ends of a network would, and writes
/// what the receiving end holds: the network texture and the output clip's samples.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("usage: IN.png IN.wav OUT.png [OUT.wav]");
            return 1;
        }
        // Without a fourth argument, the WAV goes beside OUT.png with its extension swapped.
        string outWav = args.Length > 3 ? args[3] : Path.ChangeExtension(args[2], ".wav");
        Environment.SetEnvironmentVariable("MIC_WAV", Path.GetFullPath(args[1]));
        // LoadImage replaces the 2x2 size with the image's own.
        Texture2D picture = new Texture2D(2, 2);
        picture.LoadImage(File.ReadAllBytes(args[0]));

        VideoChat.SetVideoQuality(VideoQuality.high);
        VideoChat.SetAudioQuality(AudioQuality.low);
        VideoChat.SetCompression(Compression.low);
        VideoChat.Init(0, 30);
        VideoChat.AddVideo();
        VideoChat.AddAudio();

        int videoCount = 0, soundCount = 0, silentCount = 0;
        TextWriter console = Console.Out;
        Console.SetOut(TextWriter.Null); // the library logs every packet
        // 45 frames of 1/30 s, about 1.5 seconds, each padded by a 33 ms sleep.
        for (int frame = 0; frame < 45; frame++)
        {
            Engine.Frame(1f / 30);
            Thread.Sleep(33);
            VideoChat.PreVideo();
            VideoChat.FromVideoTexture2D(picture);
            VideoChat.PostVideo();
            VideoChat.FromAudio();

            // The queue is copied and cleared before delivery, so each of this frame's packets is
            // delivered once.
            VideoPacket[] video = VideoChat.videoPackets.ToArray();
            VideoChat.videoPackets.Clear();
            foreach (VideoPacket packet in video)
            {
                VideoChat.ToVideo(packet.x, packet.y, packet.data, packet.timestamp);
            }
            AudioPacket[] audio = VideoChat.audioPackets.ToArray();
            VideoChat.audioPackets.Clear();
            foreach (AudioPacket packet in audio)
            {
                VideoChat.ToAudio(packet.position, packet.length, packet.data, packet.timestamp);
                // Four-byte audio packets are counted as silent, and all others as sound.
                soundCount += packet.data.Length == 4 ? 0 : 1;
                silentCount += packet.data.Length == 4 ? 1 : 0;
            }
            videoCount += video.Length;
        }

        Console.SetOut(console);
        Texture2D received = VideoChat.networkTexture;
        File.WriteAllBytes(args[2], received.EncodeToPNG());
        // Scaling without Apply only rewrites the picture's pixel data, so the two arrays line up
        // index for index. The sum covers r, g and b, hence the division by the pixel count and by
        // 3.
        TextureScale.Bilinear(picture, received.width, received.height, false);
        Color32[] sent = picture.GetPixels32();
        Color32[] got = received.GetPixels32();
        double difference = 0;
        for (int i = 0; i < got.Length; i++)
        {
            difference += Math.Abs(sent[i].r - got[i].r) + Math.Abs(sent[i].g - got[i].g) + Math.Abs(sent[i].b - got[i].b);
        }
        Console.WriteLine($"video: {videoCount} packets, {args[2]} {received.width}x{received.height}, mean difference from the input at that size {difference / got.Length / 3:0.00} of 255");

        float[] samples = new float[VideoChat.audioOut.clip.samples];
        VideoChat.audioOut.clip.GetData(samples, 0);
        using (BinaryWriter wav = new BinaryWriter(File.Create(outWav)))
        {
            int rate = VideoChat.audioFrequency, size = samples.Length * 2;
            // Writes a 44-byte PCM header, each value as four bytes on a little-endian machine.
            // 0x10001 holds format 1 and one channel as two 16-bit halves, rate * 2 is the byte
            // rate for 16-bit mono, and 0x100002 is block align 2 with 16 bits.
            foreach (object part in new object[] { "RIFF", 36 + size, "WAVEfmt ", 16, 0x10001, rate, rate * 2, 0x100002, "data", size })
            {
                wav.Write(part is string text ? Encoding.ASCII.GetBytes(text) : BitConverter.GetBytes((int)part));
            }
            foreach (float sample in samples)
            {
                // Samples are clamped to -1..1 before scaling to the 16-bit range.
                wav.Write((short)(Mathf.Clamp(sample, -1f, 1f) * 32767));
            }
        }
        Console.WriteLine($"audio: {soundCount} sound and {silentCount} silent packets, {outWav} {samples.Length} samples at {VideoChat.audioFrequency} Hz");
        return 0;
    }
}
