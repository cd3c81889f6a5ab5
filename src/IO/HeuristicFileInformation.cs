using System.IO;
using System.Text;

namespace GitHub.IO
{
    /// <summary>
    /// Whether a file's content is binary, and how its text is encoded, judged from the first
    /// 8000 bytes the way git does: a byte order mark names the encoding, otherwise a NUL byte
    /// means binary. Text without a mark is UTF-8 when it decodes as UTF-8, else the system's
    /// ANSI code page.
    /// </summary>
    public class HeuristicFileInformation
    {
        const int bytesToInspect = 8000;

        HeuristicFileInformation(bool isBinaryFile, Encoding textEncoding)
        {
            IsBinaryFile = isBinaryFile;
            TextEncoding = textEncoding;
        }

        public bool IsBinaryFile { get; private set; }

        /// <summary>
        /// Null for a binary file.
        /// </summary>
        public Encoding TextEncoding { get; private set; }

        public static HeuristicFileInformation GetInformationForBlob(string path, Stream content)
        {
            var buffer = new byte[bytesToInspect];
            var count = 0;
            int read;
            while (count < buffer.Length && (read = content.Read(buffer, count, buffer.Length - count)) > 0)
            {
                count += read;
            }

            var encodingWithMark = GetEncodingFromByteOrderMark(buffer, count);
            if (encodingWithMark != null)
            {
                return new HeuristicFileInformation(false, encodingWithMark);
            }

            if (System.Array.IndexOf(buffer, (byte)0, 0, count) >= 0)
            {
                return new HeuristicFileInformation(true, null);
            }

            return new HeuristicFileInformation(false, IsUtf8(buffer, count) ? new UTF8Encoding(false) : Encoding.Default);
        }

        static Encoding GetEncodingFromByteOrderMark(byte[] bytes, int count)
        {
            if (StartsWith(bytes, count, 0xEF, 0xBB, 0xBF)) return new UTF8Encoding(true);
            if (StartsWith(bytes, count, 0xFF, 0xFE, 0x00, 0x00)) return Encoding.UTF32;
            if (StartsWith(bytes, count, 0x00, 0x00, 0xFE, 0xFF)) return new UTF32Encoding(true, true);
            if (StartsWith(bytes, count, 0xFF, 0xFE)) return Encoding.Unicode;
            if (StartsWith(bytes, count, 0xFE, 0xFF)) return Encoding.BigEndianUnicode;
            return null;
        }

        static bool StartsWith(byte[] bytes, int count, params byte[] mark)
        {
            if (count < mark.Length) return false;
            for (var i = 0; i < mark.Length; i++)
            {
                if (bytes[i] != mark[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// A character cut off at the end of the inspected bytes does not count against UTF-8.
        /// </summary>
        static bool IsUtf8(byte[] bytes, int count)
        {
            var decoder = new UTF8Encoding(false, true).GetDecoder();
            try
            {
                decoder.GetCharCount(bytes, 0, count, false);
                return true;
            }
            catch (DecoderFallbackException)
            {
                return false;
            }
        }
    }
}
