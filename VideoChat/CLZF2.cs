/*
 * Compresses and expands byte arrays in the LZF chunk format described on the class. Compress
 * hashes each three-byte window into a table of last positions, writes pending literals through
 * AddLiterals before every back-reference, and writes the tail at the end. Decompress replays the
 * chunks into a growing list.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// LZF coding. The stream is a run of chunks: a control byte below 32 is followed by that many
/// plus one literal bytes; otherwise its top 3 bits are the copy length less 2 (7: add the next
/// byte), its low 5 bits and the next byte the distance back less 1.
/// </summary>
public static class CLZF2
{
    private const int HashBits = 14;
    private const int MaxLiterals = 32;
    private const int MaxDistance = 1 << 13;
    private const int MaxCopy = 7 + 255 + 2;

    public static byte[] Compress(byte[] input)
    {
        List<byte> output = new List<byte>(input.Length + input.Length / MaxLiterals + 1);
        // Positions are stored plus one, so the zero a new table holds reads back as candidate -1,
        // meaning no match.
        int[] lastSeen = new int[1 << HashBits];
        int literalStart = 0;
        int i = 0;
        while (i + 2 < input.Length)
        {
            int hash = (int)((uint)((input[i] << 16) | (input[i + 1] << 8) | input[i + 2]) * 2654435761u >> (32 - HashBits));
            int candidate = lastSeen[hash] - 1;
            lastSeen[hash] = i + 1;
            int length = 0;
            // Capping the gap at 8192 keeps distance, the gap less one, within 13 bits: 5 in the
            // control byte and 8 in the last byte.
            if (candidate >= 0 && i - candidate <= MaxDistance)
            {
                int most = Math.Min(MaxCopy, input.Length - i);
                while (length < most && input[candidate + length] == input[i + length])
                {
                    length++;
                }
            }
            // Short matches and hash collisions (length 0) leave i's byte pending as a literal. A
            // length of 3 or more also makes the control byte's top bits at least 1, so the byte
            // never reads as a literal count.
            if (length < 3)
            {
                i++;
                continue;
            }
            AddLiterals(output, input, literalStart, i);
            int distance = i - candidate - 1;
            // Example: length 5 at distance 300 gives (3 << 5) | 1 = 0x61, then 300 & 0xFF = 44.
            // Length 20 puts 7 in the top bits and 11 in an extra byte.
            output.Add((byte)((Math.Min(length - 2, 7) << 5) | (distance >> 8)));
            if (length - 2 >= 7)
            {
                output.Add((byte)(length - 2 - 7));
            }
            output.Add((byte)distance);
            i += length;
            literalStart = i;
        }
        // The final two bytes never enter the loop and leave here as literals; empty input gives
        // empty output.
        AddLiterals(output, input, literalStart, input.Length);
        return output.ToArray();
    }

    public static byte[] Decompress(byte[] input)
    {
        List<byte> output = new List<byte>(input.Length * 2);
        int i = 0;
        while (i < input.Length)
        {
            int control = input[i++];
            if (control < MaxLiterals)
            {
                output.AddRange(new ArraySegment<byte>(input, i, control + 1));
                i += control + 1;
                continue;
            }
            int length = control >> 5;
            if (length == 7)
            {
                length += input[i++];
            }
            int from = output.Count - ((control & 0x1f) << 8) - input[i++] - 1;
            if (from < 0)
            {
                throw new ArgumentException("LZF copy reaches before the start of the data");
            }
            // Copying one byte at a time lets a copy overlap its own output: distance 0 with
            // length 5 repeats the last byte five times.
            for (int k = 0; k < length + 2; k++)
            {
                output.Add(output[from + k]);
            }
        }
        return output.ToArray();
    }

    /// <summary>
    /// Splits the range into runs of at most 32, each led by its count less one: 70 bytes become
    /// runs of 32, 32 and 6.
    /// </summary>
    private static void AddLiterals(List<byte> output, byte[] input, int start, int end)
    {
        for (; start < end; start += MaxLiterals)
        {
            int count = Math.Min(MaxLiterals, end - start);
            output.Add((byte)(count - 1));
            output.AddRange(new ArraySegment<byte>(input, start, count));
        }
    }
}
