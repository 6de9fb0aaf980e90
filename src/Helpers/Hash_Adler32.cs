/*
 * Computes Adler-32 checksums of byte arrays, text and files as eight uppercase hex digits. It
 * keeps two running sums modulo 65521, with the second sum in the high 16 bits. Files are read in
 * 4096-byte blocks and fed through the resumable overload, which unpacks both sums from the
 * previous result.
 */
using System.IO;
using System.Text;

namespace IxlaTo.Helpers
{
    public class Hash_Adler32
    {
        private const uint MOD_ADLER = 65521;
        private const int HashSize = 32;
        public Hash_Adler32() { }
        public string EmptyHash()
        {
            string empty = "";
            for (int i = 0; i < HashSize / 4; i++)
                empty += "F";
            return empty;
        }
        /// <summary>
        /// Resumes from a previous checksum, where the low half is sum a and the high half is sum
        /// b. The loop runs from index up to, but not including, length.
        /// </summary>
        public uint ComputeChecksum(byte[] bytes, int index, int length, uint initialvalue)
        {
            uint a = (initialvalue & 0xFFFF);
            uint b = ((initialvalue >> 16) & 0xFFFF);
            for (int i = index; i < length; ++i)
            {
                a = (a + bytes[i]) % MOD_ADLER;
                b = (b + a) % MOD_ADLER;
            }
            return (b << 16) | a;
        }
        /// <summary>
        /// Starts from a=1 and b=0. For the single byte "a" (97), a=98 and b=98, which gives
        /// 0x00620062, returned as 00620062.
        /// </summary>
        public string ComputeChecksum(byte[] bytes)
        {
            uint a = 1;
            uint b = 0;
            for (int i = 0; i < bytes.Length; ++i)
            {
                a = (a + bytes[i]) % MOD_ADLER;
                b = (b + a) % MOD_ADLER;
            }
            return ((b << 16) | a).ToString("X8");
        }
        public string ComputeChecksum(string text)
        {
            byte[] bytes = UTF8Encoding.UTF8.GetBytes(text);
            return ComputeChecksum(bytes);
        }
        public string ComputeChecksum(string text, Encoding encoding)
        {
            byte[] bytes = encoding.GetBytes(text);
            return ComputeChecksum(bytes);
        }
        public string ComputeFileChecksum(string filename)
        {
            if (File.Exists(filename))
            {
                int blockSize = 4096;
                byte[] bytes = new byte[blockSize];
                FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                uint a = 1;
                int readCount;
                while ((readCount = fileStream.Read(bytes, 0, blockSize)) > 0)
                    a = ComputeChecksum(bytes, 0, readCount, a);
                // An empty file yields FFFFFFFF, the same string EmptyHash returns for a missing
                // file.
                if (fileStream.Length == 0)
                    a = 0xFFFFFFFF;
                fileStream.Close();
                return a.ToString("X8");
            }
            else
                return EmptyHash();
        }


    }
}
