/*
 * Converts text to and from a compact string form: UTF-8 bytes are GZip-compressed and
 * Base64-encoded, and decompression reverses both steps. Null or empty input gives an empty string
 * in either direction.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;


namespace BriveLix.Moudle
{
    public class TextCompressor
    {
        public static string GZipCompressString(string rawString)
        {
            if (string.IsNullOrEmpty(rawString) || rawString.Length == 0)
            { 
                return "";
            }
            else
            {
                return Convert.ToBase64String(Compress(Encoding.UTF8.GetBytes(rawString.ToString())));
            }
        }

        public static string GZipDecompressString(string zippedString)
        {
            if (string.IsNullOrEmpty(zippedString) || zippedString.Length == 0)
            {
                return "";
            }
            else
            {
                // Convert.FromBase64String throws FormatException if the text is not valid Base64.
                byte[] zippedData = Convert.FromBase64String(zippedString.ToString());
                return (string)(Encoding.UTF8.GetString(Decompress(zippedData)));
            }
        }


        private static byte[] Compress(byte[] rawData)
        {
            MemoryStream ms = new MemoryStream();
            // leaveOpen is true so ms can still be read after the GZip stream closes. Close
            // flushes the last block and trailer, so ToArray must come after it.
            var compressedzipStream = new GZipStream(ms, CompressionMode.Compress, true);
            compressedzipStream.Write(rawData, 0, rawData.Length);
            compressedzipStream.Close();
            return ms.ToArray();
        }

        private static byte[] Decompress(byte[] zippedData)
        {
            var ms = new MemoryStream(zippedData);
            var compressedzipStream = new GZipStream(ms, CompressionMode.Decompress);
            var outBuffer = new MemoryStream();
            byte[] block = new byte[1024];
            // Reads 1024-byte blocks until Read returns 0 at the end of the decompressed data.
            while (true)
            {
                int bytesRead = compressedzipStream.Read(block, 0, block.Length);
                if (bytesRead <= 0)
                    break;
                else
                    outBuffer.Write(block, 0, bytesRead);
            }
            compressedzipStream.Close();
            return outBuffer.ToArray();
        }
    }
}
