// Stand-in for LZ4ps.LZ4Codec: raw LZ4 blocks (no frame, no length prefix), encoded and decoded by
// K4os.Compression.LZ4.
using K4os.Compression.LZ4;

namespace LZ4ps
{
    public static class LZ4Codec
    {
        /// <summary>The LZ4 block for the input's bytes.</summary>
        public static byte[] Encode32(byte[] input, int inputOffset, int inputLength)
        {
            var output = new byte[K4os.Compression.LZ4.LZ4Codec.MaximumOutputSize(inputLength)];
            var length = K4os.Compression.LZ4.LZ4Codec.Encode(input, inputOffset, inputLength, output, 0, output.Length, LZ4Level.L00_FAST);
            Array.Resize(ref output, length);
            return output;
        }

        /// <summary>
        /// Decodes the block into output and returns the decoded length. With knownOutputLength the block must decode
        /// to exactly outputLength bytes; otherwise outputLength is the room there is.
        /// </summary>
        public static int Decode32(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength, bool knownOutputLength)
        {
            var length = K4os.Compression.LZ4.LZ4Codec.Decode(input, inputOffset, inputLength, output, outputOffset, outputLength);
            if (length < 0 || (knownOutputLength && length != outputLength))
                throw new ArgumentException("LZ4 block is corrupted, or invalid length has been given.");
            return length;
        }
    }
}
