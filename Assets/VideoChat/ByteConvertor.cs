/*
 * Static helpers that pack float arrays into bytes and back, four bytes per float in
 * BitConverter's machine byte order, and that join two arrays of bytes or of floats end to end.
 */
using UnityEngine;

namespace Assets.VideoChat
{
    public class ByteConvertor
    {
        public static byte[] ToByte(float[] floats)
        {
            // The output holds exactly four bytes per input float; an empty array gives an empty
            // result.
            var bytes = new byte[floats.Length * 4];

            int bytesCounter = 0;

            for(int i = 0; i < floats.Length; i++)
            {
                // Byte order follows BitConverter.IsLittleEndian, so both sides must share it for
                // ToFloat to restore the same values.
                var floatBytes = System.BitConverter.GetBytes(floats[i]);

                bytes[bytesCounter] = floatBytes[0];
                bytes[bytesCounter + 1] = floatBytes[1];
                bytes[bytesCounter + 2] = floatBytes[2];
                bytes[bytesCounter + 3] = floatBytes[3];

                bytesCounter += 4;
            }

            return bytes;
        }

        public static float[] ToFloat(byte[] bytes)
        {
            // Integer division drops 1–3 trailing bytes; for example, 10 bytes give 2 floats.
            float[] floats = new float[bytes.Length / 4];

            int bytesCounter = 0;
            for (int i = 0; i < floats.Length; i++)
            {
                floats[i] = System.BitConverter.ToSingle(bytes, bytesCounter);
                bytesCounter += 4;
            }

            return floats;
        }

        public static byte[] MergeByte(byte[] a1, byte[] a2)
        {
            // The result holds a1's elements followed by a2's, and either array may be empty.
            byte[] merge = new byte[a1.Length + a2.Length];

            for (int i = 0; i < a1.Length; i++)
            {
                merge[i] = a1[i];
            }

            for (int i = 0; i < a2.Length; i++)
            {
                merge[i + a1.Length] = a2[i];
            }

            return merge;
        }

        public static float[] MergeFloat(float[] a1, float[] a2)
        {
            float[] merge = new float[a1.Length + a2.Length];

            for (int i = 0; i < a1.Length; i++)
            {
                merge[i] = a1[i];
            }

            for (int i = 0; i < a2.Length; i++)
            {
                // The second array starts at offset a1.Length; lengths 3 and 2 fill indices 0–2
                // and then 3–4.
                merge[i + a1.Length] = a2[i];
            }

            return merge;
        }
    }
}
