/*
 * Drives the static VideoChat state end to end without a network: each test resets that state,
 * lets Engine advance frames and clock, queues packets through the From* senders, and feeds them
 * straight back into the matching To* receivers. The tests then check the packets and the textures
 * and clips they produce. Video must first be primed: a size packet goes out, and the receiver
 * answers with a confirmation, before picture chunks follow. Microphone and webcam input come from
 * the MIC_WAV and WEBCAM_IMAGE environment variables, which the tests set before AddAudio or
 * AddVideo.
 */
using System;
using System.Linq;
using System.Threading;
using Assets.VideoChat;
using UnityEngine;
using Xunit;
using static VideoChat;

public class VideoChatTests : IDisposable
{
    // Runs at the start of every test (xunit makes an instance for each).
    public VideoChatTests()
    {
        // Every field below is static and outlives the previous test, so each one is reset here.
        // Otherwise leftover packets, textures or timers would leak into the next test.
        Engine.Reset();
        videoPackets.Clear();
        audioPackets.Clear();
        webCamTextures = null;
        networkTexture = tempImage = lastImage = tempChunk = null;
        audioHistory = audioInHistory = null;
        lastMicPosition = oldAudioLength = videoPacketsSent = 0;
        refreshTimer = acousticDelayStart = 0;
        // Echo cancellation lowers this threshold while the far side speaks, so it is restored to
        // the configured value.
        currentAudioThreshold = audioThreshold;
        SetEchoCancellation(EchoCancellation.off);
        SetVideoQuality(VideoQuality.low);
        SetAudioQuality(AudioQuality.low);
        SetCompression(Compression.high);
    }

    public void Dispose()
    {
        // Clearing these keeps a fake microphone or webcam set by one test from reaching the next.
        Environment.SetEnvironmentVariable("MIC_WAV", null);
        Environment.SetEnvironmentVariable("WEBCAM_IMAGE", null);
    }

    // The jobs

    [Fact]
    public void VideoIsPrimedConfirmedThenSentIntoTheNetworkTexture()
    {
        // Priming yields one packet whose x and y carry the picture size and whose data is 2
        // bytes. Delivering it sizes networkTexture and queues a 3-byte confirmation back.
        Texture2D picture = Pattern(64);
        Action send = () => FromVideoTexture2D(picture);
        Init(0, 30);
        AddVideo();
        VideoPacket prime = Assert.Single(Send(send));
        Assert.Equal(new[] { 64, 64, 2 }, new[] { prime.x, prime.y, prime.data.Length });
        Assert.Equal(new[] { 64, 64 }, new[] { networkTexture.width, networkTexture.height });
        Assert.Equal(3, Assert.Single(Deliver()).data.Length);

        VideoPacket[] sent = Send(send);
        // After confirmation a frame has a 1-byte packet first, then the encoded picture.
        Assert.Equal(new[] { 2, 1, 0xFF }, new int[] { sent.Length, sent[0].data.Length, sent[1].data[0] });
        // The encoding can lose detail, so the pictures are compared by mean red plus green
        // difference rather than exactly.
        Assert.True(picture.GetPixels().Zip(networkTexture.GetPixels(), (p, q) => Math.Abs(p.r - q.r) + Math.Abs(p.g - q.g)).Average() < 0.05f);

        // An unchanged picture sends only the 1-byte packet.
        Assert.Single(Assert.Single(Send(send)).data);
    }

    [Fact]
    public void AudioGoesOutSilentOrCompressedIntoTheOutputClip()
    {
        // 5000 samples: the first 2500 are zero, the rest a loud sine, so both silent and sounding
        // packets appear.
        Environment.SetEnvironmentVariable("MIC_WAV", Game.Wav(5000, i => (short)(i < 2500 ? 0 : 16000 * Math.Sin(i * 0.5))));
        AddAudio();
        int[] count = new int[2];
        for (int n = 0; n < 30; n++)
        {
            // Real time must pass for the microphone to record new samples.
            Thread.Sleep(40);
            Engine.Frame(0.04f);
            FromAudio();
            foreach (AudioPacket packet in audioPackets.ToArray())
            {
                audioPackets.Remove(packet);
                ToAudio(packet.position, packet.length, packet.data, packet.timestamp);
                // 4-byte packets stand for silence, so the expected output is zeros over their
                // stretch.
                bool blank = packet.data.Length == 4;
                float[] heard = blank ? new float[packet.length] : Samples(audioIn.clip, packet.position, packet.length);
                Assert.Equal(heard, Samples(audioOut.clip, packet.position, packet.length));
                count[blank ? 0 : 1]++;
            }
        }
        Assert.True(count.Min() > 0, string.Join(" silent, sound ", count));
    }

    [Fact]
    public void SettingsSetSizesFrequenciesAndCoding()
    {
        foreach (VideoQuality quality in Enum.GetValues(typeof(VideoQuality)))
        {
            SetVideoQuality(quality);
            // Each step of quality doubles the size, e.g. value 1 gives 64 << 1 = 128.
            int size = 64 << (int)quality;
            Assert.Equal(new[] { size, size, size }, new[] { requestedWidth, requestedHeight, chunkSize });
        }
        SetAudioQuality(AudioQuality.high);
        AddAudio();
        Assert.Equal(new[] { 8000, 8000, 8000 }, new[] { audioFrequency, audioIn.clip.frequency, audioOut.clip.samples });
        SetCompression(Compression.low);
        Assert.True(pngCompression);
        SetCompression(Compression.high);
        Assert.False(pngCompression);
    }

    // Video rules

    [Fact]
    public void ToVideoTellsPacketsApartByLength()
    {
        AddVideo();
        // A 2-byte packet with x = 0 is ignored: no texture and no reply.
        ToVideo(0, 16, new byte[2], 0);
        Assert.Null(networkTexture);
        Assert.Empty(videoPackets);

        // With a nonzero x, the same length is a priming packet that sizes the texture to x by y
        // and queues a 3-byte reply.
        ToVideo(32, 16, new byte[] { 1, 0 }, 0);
        Assert.Equal(new[] { 32, 16 }, new[] { networkTexture.width, networkTexture.height });
        Assert.Equal(3, Assert.Single(videoPackets).data.Length);

        // A 3-byte packet is the confirmation that sets videoPrimed.
        ToVideo(0, 0, new byte[3], 0);
        Assert.True(videoPrimed);

        chunkSize = 16;
        tempChunk = new Texture2D(16, 16);
        ToVideo(16, 0, Pattern(16).EncodeToPNG(), 0);
        ToVideo(0, 0, Pattern(8).EncodeToPNG(), 0);
        ToVideo(0, 0, new byte[1], 0);
        // Only the block from x = 16 to 31 is checked, and it must hold the 16-pixel pattern.
        Assert.Equal(Pattern(16).GetPixels32(), networkTexture.GetPixels(16, 0, 16, 16).Select(c => (Color32)c));
    }

    [Fact]
    public void WebcamVideoGoesOutInChangedChunkSquares()
    {
        Environment.SetEnvironmentVariable("WEBCAM_IMAGE", Game.Png(Pattern(64)));
        SetCompression(Compression.low);
        chunkSize = 16;
        packetsPerFrame = 16;
        Init(0, 30);
        AddVideo();
        VideoPacket prime = Send(FromVideo).Single();
        // Here the prime's first data byte is 0.
        Assert.Equal(new[] { 64, 64, 0 }, new[] { prime.x, prime.y, prime.data[0] });
        Deliver();

        // The first packet of the frame is skipped, leaving the chunks. A 64-pixel picture in
        // 16-pixel chunks gives 4 by 4 = 16 distinct squares.
        VideoPacket[] chunks = Send(FromVideo).Skip(1).ToArray();
        Assert.Equal(16, chunks.Select(c => c.x * 100 + c.y).Distinct().Count());
        // 0x89 is the first byte of a PNG signature, since low compression selects PNG.
        Assert.All(chunks, c => Assert.Equal(new[] { 0, 0, 0x89 }, new[] { c.x % 16, c.y % 16, c.data[0] }));
        Assert.Equal(Pattern(64).GetPixels32(), networkTexture.GetPixels32());

        // A texture's pictures go out in squares each time they change, not only the first time.
        Texture2D darker = Pattern(64);
        darker.SetPixels(darker.GetPixels().Select(c => new Color(c.r / 2, c.g / 2, c.b / 2)).ToArray());
        foreach (Texture2D picture in new[] { darker, Pattern(64) })
        {
            Send(() => FromVideoTexture2D(picture));
            Assert.Equal(picture.GetPixels32(), networkTexture.GetPixels32());
        }

        // So does a camera's render texture, a few squares a frame until all have gone.
        packetsPerFrame = 4;
        renderTextureCamera = new GameObject("Camera").AddComponent<Camera>();
        // At 4 chunks a frame, 6 frames give 24 slots, enough for all 16 squares.
        for (int frame = 0; frame < 6; frame++)
        {
            Send(() => { for (var step = FromVideoRenderTexture(); step.MoveNext();) { } });
        }
        Assert.All(networkTexture.GetPixels32(), c => Assert.Equal(new[] { 49, 77, 121 }, new int[] { c.r, c.g, c.b }));
    }

    // Audio rules

    [Fact]
    public void FourBytePacketsBlankTheirStretchOnly()
    {
        AddAudio();
        audioOut.clip.SetData(Enumerable.Repeat(1f, 5000).ToArray(), 0);
        ToAudio(100, 50, new byte[4], 0);
        // A zero length blanks nothing, so sample 300 stays 1.
        ToAudio(300, 0, new byte[4], 0);
        Assert.Equal(new[] { 1f, 0f, 0f, 1f, 1f }, new[] { 99, 100, 149, 150, 300 }.Select(i => Samples(audioOut.clip, i, 1)[0]));
    }

    [Fact]
    public void EchoCancellationMutesTheMicrophoneWhileTheFarSideSpeaks()
    {
        Environment.SetEnvironmentVariable("MIC_WAV", Game.Wav(5000, i => (short)(16000 * Math.Sin(i * 0.5))));
        AddAudio();
        byte[] farSound = CLZF2.Compress(ByteConvertor.ToByte(new[] { 0.5f, -0.5f }));
        ToAudio(0, 2, farSound, 0);
        Assert.Equal(audioThreshold, currentAudioThreshold);

        SetEchoCancellation(EchoCancellation.on);
        // The engine clock advances before the far side's sound arrives.
        Engine.Frame(1f);
        ToAudio(0, 2, farSound, 0);
        Assert.Equal(new object[] { 1f, Speaker.Remote }, new object[] { currentAudioThreshold, speaker });
        Assert.True(Listen().All(p => p.data.Length == 4));
        // 1.2 seconds later the microphone's sound gets through again, and the threshold is back
        // to normal.
        Engine.Frame(1.2f);
        Assert.Contains(Listen(), p => p.data.Length > 4);
        Assert.Equal(audioThreshold, currentAudioThreshold);
    }

    private static AudioPacket[] Listen()
    {
        // Packets already queued are dropped, so only those from these three reads are returned.
        audioPackets.Clear();
        for (int n = 0; n < 3; n++)
        {
            Thread.Sleep(30);
            FromAudio();
        }
        return audioPackets.ToArray();
    }

    private static VideoPacket[] Send(Action send)
    {
        // Each call advances the clock by 0.1 s and runs one full video cycle around the sender.
        Engine.Frame(0.1f);
        PreVideo();
        send();
        PostVideo();
        return Deliver();
    }

    private static VideoPacket[] Deliver()
    {
        // The queue is copied and cleared before replaying, because ToVideo can queue replies.
        // Those replies stay for the next Send or Deliver.
        VideoPacket[] packets = videoPackets.ToArray();
        videoPackets.Clear();
        Array.ForEach(packets, packet => ToVideo(packet.x, packet.y, packet.data, packet.timestamp));
        return packets;
    }

    private static Texture2D Pattern(int size)
    {
        Texture2D texture = new Texture2D(size, size, TextureFormat.RGB24, false);
        // Red follows the column and green the row, since i / size is integer division. Blue is
        // fixed at 0.5. For example, with size 64 and i = 65: red 1/64, green 0.2 + 1/128.
        texture.SetPixels(Enumerable.Range(0, size * size).Select(i => new Color(i % size / (float)size, 0.2f + i / size / (float)size / 2, 0.5f)).ToArray());
        return texture;
    }

    private static float[] Samples(AudioClip clip, int position, int length)
    {
        float[] samples = new float[length];
        // Reads length samples starting at position.
        clip.GetData(samples, position);
        return samples;
    }
}
