/*
 * Four wrappers over the .NET SHA1, SHA256, SHA512 and MD5 implementations share one shape. Each
 * creates its algorithm object once in the constructor, reuses it for every call, and returns the
 * digest as uppercase hex with no separators. Text is hashed as UTF-8 unless an encoding is
 * passed, and files are hashed by streaming them through the algorithm. A missing file gives a
 * string of F characters as long as a real digest, as built by EmptyHash.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace IxlaTo.Helpers
{
    public class Hash_SHA1
    {
        /// <summary>
        /// One algorithm object per instance. HashAlgorithm objects hold internal state during
        /// ComputeHash, so one instance should not be used from several threads at once.
        /// </summary>
        private SHA1 sha1;
        public Hash_SHA1()
        {
            sha1 = SHA1.Create();
        }
        /// <summary>
        /// HashSize is in bits and each hex digit carries 4 bits, so SHA-1's 160 bits give 40 F
        /// characters.
        /// </summary>
        public string EmptyHash()
        {
            string empty = "";
            for (int i = 0; i < sha1.HashSize / 4; i++)
                empty += "F";
            return empty;
        }
        public string ComputeChecksum(byte[] bytes)
        {
            // BitConverter.ToString writes bytes as pairs joined by dashes, such as 0A-1B;
            // removing the dashes leaves 0A1B.
            return BitConverter.ToString(sha1.ComputeHash(bytes)).Replace("-", string.Empty).ToUpper();
        }
        public string ComputeChecksum(string text)
        {
            // The same text gives different digests under different encodings. This overload
            // always uses UTF-8, so a caller comparing against a digest made elsewhere must match
            // that encoding.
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
            string hash;
            if (File.Exists(filename))
            {
                // File.OpenRead opens the file read-only and lets other readers open it too.
                FileStream fileStream = File.OpenRead(filename);
                // ComputeHash reads the stream to its end in chunks, so the whole file is never
                // held in memory.
                hash = BitConverter.ToString(sha1.ComputeHash(fileStream)).Replace("-", string.Empty);
                hash = hash.ToUpper();
                fileStream.Close();
            }
            else
                hash = EmptyHash();
            return hash;
        }
    }

    public class Hash_SHA256
    {
        private SHA256 sha256;
        public Hash_SHA256()
        {
            sha256 = SHA256.Create();
        }
        public string EmptyHash()
        {
            string empty = "";
            // 256 bits give 64 F characters.
            for (int i = 0; i < sha256.HashSize / 4; i++)
                empty += "F";
            return empty;
        }
        public string ComputeChecksum(byte[] bytes)
        {
            return BitConverter.ToString(sha256.ComputeHash(bytes)).Replace("-", string.Empty).ToUpper();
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
            string hash;
            if (File.Exists(filename))
            {
                FileStream fileStream = File.OpenRead(filename);
                hash = BitConverter.ToString(sha256.ComputeHash(fileStream)).Replace("-", string.Empty);
                hash = hash.ToUpper();
                fileStream.Close();
            }
            else
                hash = EmptyHash();
            return hash;
        }
    }
    public class Hash_SHA512
    {
        private SHA512 sha512;
        public Hash_SHA512()
        {
            sha512 = SHA512.Create();
        }
        public string EmptyHash()
        {
            string empty = "";
            // 512 bits give 128 F characters.
            for (int i = 0; i < sha512.HashSize / 4; i++)
                empty += "F";
            return empty;
        }
        public string ComputeChecksum(byte[] bytes)
        {
            return BitConverter.ToString(sha512.ComputeHash(bytes)).Replace("-", string.Empty).ToUpper();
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
            string hash;
            if (File.Exists(filename))
            {
                FileStream fileStream = File.OpenRead(filename);
                hash = BitConverter.ToString(sha512.ComputeHash(fileStream)).Replace("-", string.Empty);
                hash = hash.ToUpper();
                fileStream.Close();
            }
            else
                hash = EmptyHash();
            return hash;
        }
    }
    public class Hash_MD5
    {
        private MD5 md5;
        public Hash_MD5()
        {
            md5 = MD5.Create();
        }
        public string EmptyHash()
        {
            string empty = "";
            // 128 bits give 32 F characters.
            for (int i = 0; i < md5.HashSize / 4; i++)
                empty += "F";
            return empty;
        }
        public string ComputeChecksum(byte[] bytes)
        {
            return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", string.Empty).ToUpper();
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
            string hash;
            if (File.Exists(filename))
            {
                FileStream fileStream = File.OpenRead(filename);
                hash = BitConverter.ToString(md5.ComputeHash(fileStream)).Replace("-", string.Empty);
                hash = hash.ToUpper();
                fileStream.Close();
            }
            else
                hash = EmptyHash();
            return hash;
        }
    }
}
