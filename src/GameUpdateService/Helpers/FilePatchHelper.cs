/*
 * Computes SHA-1 digests of streams and files as uppercase hex text, compares them with expected
 * hex strings, and unpacks LZMA-compressed files. ComputeHash is the one hashing routine, and
 * CompareHash, EqualsFileHash and MakeFileHash all go through it, so their hex formats agree.
 * EqualsFileHash logs every failure and reports it as false, while MakeFileHash and
 * DeCompressFiles let errors reach the caller.
 */
using NCLog;
using SevenZip.Compression.LZMA;
using System;
using System.IO;
using System.Security.Cryptography;

namespace GameUpdateService.Helpers
{
    public class FilePatchHelper
    {
        public static string ComputeHash(Stream _dataStream)
        {
            if (_dataStream == null)
            {
                return null;
            }

            using (var _sha1Csp = new SHA1CryptoServiceProvider())
            {
                // SHA-1 yields 20 bytes, which BitConverter writes as dash-separated pairs.
                // Dropping the dashes leaves 40 uppercase hex characters.
                return BitConverter.ToString(_sha1Csp.ComputeHash(_dataStream)).Replace("-", String.Empty);
            }
        }

        public static bool CompareHash(Stream _origin, string _sourceHexHash)
        {
            string _originHexHash = ComputeHash(_origin);

            if (string.IsNullOrEmpty(_originHexHash) || string.IsNullOrEmpty(_sourceHexHash))
            {
                return false;
            }

            // The comparison ignores case, so a lowercase expected hash still matches the
            // uppercase output of ComputeHash.
            return string.Equals(_sourceHexHash, _originHexHash, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EqualsFileHash(string filePath, string fileHash)
        {
            if (fileHash == null)
            {
                return false;
            }

            // A missing file, an access error or a read failure is logged and reported as a
            // mismatch instead of being thrown.
            try
            {
                using (FileStream inputFileStream =
                    new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (FilePatchHelper.CompareHash(inputFileStream, fileHash))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return false;
            }

            return false;
        }

        public static string MakeFileHash(string filePath)
        {
            using (FileStream inputFileStream =
                new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return ComputeHash(inputFileStream);
            }
        }

        public static void DeCompressFiles(string inputFile, string outputFile)
        {
            try
            {
                var _decoder = new Decoder();

                using (var inputFileStream = new FileStream(inputFile, FileMode.Open))
                using (var outputFileStream = new FileStream(outputFile, FileMode.Create))
                {
                    // Header layout: 5 bytes of LZMA coder properties, then an 8-byte uncompressed
                    // length read with BitConverter, then the compressed data.
                    var properties = new byte[5];
                    inputFileStream.Read(properties, 0, 5);

                    var fileLengthBytes = new byte[8];
                    inputFileStream.Read(fileLengthBytes, 0, 8);
                    long fileLength = BitConverter.ToInt64(fileLengthBytes, 0);

                    _decoder.SetDecoderProperties(properties);
                    // The fileLength read from the header is passed as the expected output size.
                    _decoder.Code(inputFileStream, outputFileStream, inputFileStream.Length, fileLength, null);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and rethrown, so the caller knows the decompression failed.
                Logger.Instance.Error(e);
                throw;
            }
        }
    }
}
