using System;
using System.IO;

internal sealed class RunLengthCodec : IBinaryExtractor
{
    /// <summary>
    /// Run-length encodes a data block, the marker byte goes first
    /// </summary>
    /// <param name="input">Input data</param>
    /// <param name="marker">Byte written at the start of the output</param>
    /// <param name="outLen">Number of bytes in the output</param>
    /// <returns>Output data, or the input itself when encoding does not make it shorter</returns>
    public Byte[] SearchBytes(Byte[] input, Byte marker, out int outLen)
    {
        // Output is never bigger than the input; once encoding would reach input length, the input
        // is returned unchanged and outLen keeps input.Length.
        Byte[] output = new Byte[input.Length];
        outLen = input.Length;

        int index = 0;
        // The marker replaces input[0], so the first input byte is never copied; reading starts at
        // index 1.
        output[index++] = marker;
        if (index == input.Length)
        {
            return input;
        }

        int len = 1;
        do
        {
            output[index++] = input[len];
            if (index == input.Length)
            {
                return input;
            }

            // A run is at most 257 bytes, because the count byte stores length minus 2 (0..255).
            int maxlen = Math.Min(257, input.Length - len);
            int i = 1;
            while ((i < maxlen) && (input[len] == input[len + i]))
            {
                i++;
            }

            if (i > 1)
            {
                output[index++] = input[len];
                if (index == input.Length)
                {
                    return input;
                }
                // A run is written as the byte twice, then its length minus 2. For example, five
                // 'A' bytes become A A 3.
                output[index++] = (Byte)(i - 2);
                if (index == input.Length)
                {
                    return input;
                }
            }

            len += i;

        } while (len < input.Length);

        outLen = index;

        return output;
    }

    /// <summary>
    /// Expands run-length encoded data into a new memory stream
    /// </summary>
    /// <param name="inputBuffer">Input data</param>
    /// <param name="char1">Maximum output length in bytes</param>
    /// <returns>Memory stream with decompressed data</returns>
    public MemoryStream CopySegment(Byte[] inputBuffer, int char1)
    {
        // Only the initial capacity; the real limit is enforced by the length check inside the
        // loop.
        int readLenght = Math.Min(inputBuffer.Length, char1);
        MemoryStream memStream = new MemoryStream(readLenght);
        BinaryWriter writer = new BinaryWriter(memStream);

        // Index 0 holds the marker byte and is skipped.
        for (int i = 1; i < inputBuffer.Length; i++)
        {
            // Two equal neighbours mark a run; a single byte is copied as is.
            if (i == inputBuffer.Length - 1 || inputBuffer[i] != inputBuffer[i + 1])
            {
                writer.Write(inputBuffer[i]);
            }
            else
            {
                // check whether repeat count is there.
                if (i == inputBuffer.Length - 2)
                {
                    throw new Exception("stringTooLong");
                }
                // the byte after the pair holds the repeat count minus 2.
                Byte rcount = inputBuffer[i + 2];

                // repeat the character 'rcount + 2' times.
                for (int j = 0; j < rcount + 2; j++)
                {
                    writer.Write(inputBuffer[i]);
                }

                // Move on to the next character.
                i += 2;
            }
            // Checked after each byte or run, so a stream one run over char1 can be built before
            // the throw.
            if (memStream.Length > char1)
            {
                throw new Exception("stringTooLong");
            }
        }

        writer.Flush();
        memStream.Position = 0;
        return memStream;
    }
}
