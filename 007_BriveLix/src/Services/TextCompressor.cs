/*
 * GZip-compresses a string into Base64 text and reverses it. Compression UTF-8 encodes the string,
 * writes it through a GZipStream into memory and Base64-encodes the bytes. Decompression decodes
 * the Base64, inflates it in 1 KB blocks and decodes the result as UTF-8. Null or empty input
 * returns an empty string in both directions.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace BriveLix.Services
{
    ///<summary>
    /// テキストの圧縮機能
    ///</summary>
    public class TextCompressor
    {
        ///<summary>文字列をGZip圧縮する</summary>
        ///<p>引数の文字列をBase64文字列に変換して返却します。</p>
        ///<seealso cref="GZipDecompressString"/>
        public static string GZipCompressString(string rawString)
        {
            // Null and empty input return "" without running GZip, so an empty string round-trips
            // as "".
            if (string.IsNullOrEmpty(rawString) || rawString.Length == 0)
            {
                return "";
            }
            else
            {
                var rawData = Encoding.UTF8.GetBytes(rawString.ToString());
                var zippedData = Compress(rawData);
                return Convert.ToBase64String((zippedData));
            }
        }

        ///<summary>GZip圧縮した文字列を解凍する</summary>
        ///<p>
        ///引数の暗号化文字列はGZipCompressStringかVBScriptのほうで暗号化した文字列だけ対応しています。
        ///</p>
        ///<seealso cref="GZipCompressString"/>
        public static string GZipDecompressString(string zippedString)
        {
            if (string.IsNullOrEmpty(zippedString) || zippedString.Length == 0)
            {
                return "";
            }
            else
            {
                // Convert.FromBase64String throws FormatException for text that is not valid
                // Base64.
                var zippedData = Convert.FromBase64String(zippedString.ToString());
                return (Encoding.UTF8.GetString(Decompress(zippedData)));
            }
        }

        static byte[] Compress(byte[] rawData)
        {
            var ms = new MemoryStream();
            // leaveOpen is true so that Close can flush the gzip trailer into ms while ms stays
            // usable for ToArray.
            var compressedzipStream = new GZipStream(ms, CompressionMode.Compress, true);
            compressedzipStream.Write(rawData, 0, rawData.Length);
            compressedzipStream.Close();
            return ms.ToArray();
        }

        static byte[] Decompress(byte[] zippedData)
        {
            var ms = new MemoryStream(zippedData);
            var compressedzipStream = new GZipStream(ms, CompressionMode.Decompress);
            var outBuffer = new MemoryStream();
            var block = new byte[1024];
            while (true)
            {
                // Reads until Read returns 0 at the end of the compressed data, appending only the
                // bytes actually read in each block.
                var bytesRead = compressedzipStream.Read(block, 0, block.Length);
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
