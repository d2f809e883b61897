// Stand-in for the LZMA decoder of the outside compression SDK; the decoding is handed on to SharpCompress's LzmaStream.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
    /// <summary>
    /// Decodes raw LZMA data (no header): the caller reads the 5 property bytes and the output
    /// length itself, passes the properties to <see cref="SetDecoderProperties"/>, then calls
    /// <see cref="Code"/> with the input stream positioned at the compressed data.
    /// </summary>
    public class Decoder
    {
        private const int PropertiesSize = 5;

        private byte[] _Properties;

        /// <summary>
        /// Takes the 5 property bytes: lc/lp/pb, then the dictionary size (little-endian).
        /// </summary>
        public void SetDecoderProperties(byte[] properties)
        {
            _Properties = new byte[PropertiesSize];
            Array.Copy(properties, _Properties, PropertiesSize);
        }

        /// <summary>
        /// Decodes from the current position of <paramref name="inStream"/> into
        /// <paramref name="outStream"/>. Neither stream is closed; <paramref name="progress"/> is not used.
        /// <para>
        /// A known <paramref name="outSize"/> (0 or more) is decoded exactly, whether or not the data
        /// also carries an end marker, and nothing past it is read. A negative <paramref name="outSize"/>
        /// means unknown: decoding then runs to the end marker, and the compressed data must end
        /// exactly after <paramref name="inSize"/> bytes (a negative <paramref name="inSize"/>, or one
        /// past the end of a seekable stream, means "up to the end of the stream").
        /// </para>
        /// </summary>
        /// <exception cref="InvalidOperationException">SetDecoderProperties was not called.</exception>
        /// <exception cref="InvalidDataException">The data ends before <paramref name="outSize"/> bytes were decoded.</exception>
        /// <exception cref="SharpCompress.Compressors.LZMA.DataErrorException">The data is damaged.</exception>
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, object progress)
        {
            if (_Properties == null)
            {
                throw new InvalidOperationException("SetDecoderProperties must be called before Code.");
            }

            LzmaStream lzmaStream;
            if (outSize >= 0)
            {
                // LzmaStream, given an output size, insists that the range coder ends right there,
                // which fails for data that also has an end marker. So it is told nothing and the
                // loop below takes exactly outSize bytes, as the SDK's decoder does.
                lzmaStream = new LzmaStream(_Properties, inStream, -1L, -1L);
            }
            else
            {
                var inputSize = inSize;
                if (inStream.CanSeek)
                {
                    var remaining = inStream.Length - inStream.Position;
                    if (inputSize < 0 || inputSize > remaining)
                    {
                        inputSize = remaining;
                    }
                }

                lzmaStream = new LzmaStream(_Properties, inStream, inputSize, -1L);
            }

            // The LzmaStream is not disposed: disposing it would close inStream, which belongs to
            // the caller.
            var buffer = new byte[81920];
            long written = 0;
            while (outSize < 0 || written < outSize)
            {
                var count = buffer.Length;
                if (outSize >= 0 && outSize - written < count)
                {
                    count = (int)(outSize - written);
                }

                var read = lzmaStream.Read(buffer, 0, count);
                if (read <= 0)
                {
                    break;
                }

                outStream.Write(buffer, 0, read);
                written += read;
            }

            outStream.Flush();

            if (outSize >= 0 && written != outSize)
            {
                throw new InvalidDataException($"LZMA data ended after {written} of {outSize} bytes.");
            }
        }
    }
}
