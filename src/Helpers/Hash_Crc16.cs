/*
 * Table-driven CRC-16, CCITT-style CRC-16 and CRC-32 checksums for byte arrays, text and files.
 * Each class fills a 256-entry lookup table from its polynomial in the constructor, and every
 * checksum method then handles one input byte per table lookup. Hash_Crc16 and Hash_Crc32 shift
 * right and index with the low byte, while Hash_Crc16_CCIT shifts left and indexes with the high
 * byte. File checksums read 4096-byte blocks and carry the running value from block to block
 * through the resumable overload.
 */
using System.IO;
using System.Text;

namespace IxlaTo.Helpers
{
    public class Hash_Crc16
    {
        /// <summary>
        /// Each instance holds its own table, built from its own polynomial.
        /// </summary>
        private readonly ushort[] table = new ushort[256];
        private ushort polynomial = 0xA001;
        private ushort initialvalue;
        private const int HashSize = 16;
        public string EmptyHash()
        {
            string empty = "";
            for (int i = 0; i < HashSize / 4; i++)
                empty += "F";
            return empty;
        }
        // Create Table
        private void ComputeTable()
        {
            // Entry i is the CRC of the single byte i, processed bit by bit with the least
            // significant bit first. For i=1, the polynomial is applied on every one of the eight
            // steps, ending at 0xC0C1.
            for (ushort i = 0; i < table.Length; ++i)
            {
                ushort value = 0;
                ushort temp = i;
                for (byte j = 0; j < 8; ++j)
                {
                    if (((value ^ temp) & 0x0001) != 0)
                        value = (ushort)((value >> 1) ^ polynomial);
                    else
                        value >>= 1;
                    temp >>= 1;
                }
                table[i] = value;
            }
        }
        public Hash_Crc16()
        {
            ComputeTable();
        }
        public Hash_Crc16(ushort polynomial, ushort initialvalue)
        {
            this.polynomial = polynomial;
            this.initialvalue = initialvalue;
            ComputeTable();
        }
        /// <summary>
        /// Resumable form: pass the previous result as initialvalue to continue over the next
        /// block. No final inversion is applied, so the returned value can be fed straight back in.
        /// </summary>
        public ushort ComputeChecksum(byte[] bytes, int index, int length, ushort initialvalue)
        {
            ushort crc = initialvalue;
            for (int i = index; i < length; ++i)
            {
                byte temp = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ table[temp]);
            }
            return crc;
        }
        /// <summary>
        /// With the default initial value of 0, the single byte 0x01 gives temp=1 and
        /// crc=table[1]=0xC0C1, returned as C0C1.
        /// </summary>
        public string ComputeChecksum(byte[] bytes)
        {
            ushort crc = initialvalue;
            for (int i = 0; i < bytes.Length; ++i)
            {
                byte temp = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ table[temp]);
            }
            return crc.ToString("X4");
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
                ushort crc = initialvalue;
                int readCount;
                while ((readCount = fileStream.Read(bytes, 0, blockSize)) > 0)
                    crc = ComputeChecksum(bytes, 0, readCount, crc);
                if (fileStream.Length == 0)
                    crc = 0xFFFF;
                fileStream.Close();
                return crc.ToString("X4");
            }
            else
                return EmptyHash();
        }
    }

    public class Hash_Crc16_CCIT
    {
        private readonly ushort[] table = new ushort[256];
        /// <summary>
        /// 4129 is 0x1021. The table is built with the most significant bit first, which matches
        /// the left-shifting update below.
        /// </summary>
        private ushort polynomial = 4129;
        private ushort initialvalue = 0xFFFF;
        private const int HashSize = 16;
        public string EmptyHash()
        {
            string empty = "";
            for (int i = 0; i < HashSize / 4; i++)
                empty += "F";
            return empty;
        }
        // Create Table
        private void ComputeTable()
        {
            // Entry i is byte i placed in the high 8 bits and shifted left eight times. For i=1,
            // the set bit reaches 0x8000 only on the eighth step, so the entry is 0x1021 itself.
            for (int i = 0; i < table.Length; ++i)
            {
                ushort value = 0;
                ushort temp = (ushort)(i << 8);
                for (byte j = 0; j < 8; ++j)
                {
                    if (((value ^ temp) & 0x8000) != 0)
                        value = (ushort)((value << 1) ^ polynomial);
                    else
                        value <<= 1;
                    temp <<= 1;
                }
                table[i] = value;
            }
        }
        public Hash_Crc16_CCIT()
        {
            ComputeTable();
        }
        public Hash_Crc16_CCIT(ushort polynomial, ushort initialvalue)
        {
            this.polynomial = polynomial;
            this.initialvalue = initialvalue;
            ComputeTable();
        }
        public ushort ComputeChecksum(byte[] bytes, int index, int length, ushort initialvalue)
        {
            ushort crc = initialvalue;
            for (int i = index; i < length; ++i)
            {
                // The high byte of the CRC is combined with the input byte to choose the entry.
                byte temp = (byte)((crc >> 8) ^ (0xFF & bytes[i]));
                // The left shift widens the value to int, and the ushort cast drops the bits
                // shifted out above bit 15.
                crc = (ushort)((crc << 8) ^ table[temp]);
            }
            return crc;
        }
        public string ComputeChecksum(byte[] bytes)
        {
            ushort crc = initialvalue;
            for (int i = 0; i < bytes.Length; ++i)
            {
                byte temp = (byte)((crc >> 8) ^ (0xFF & bytes[i]));
                crc = (ushort)((crc << 8) ^ table[temp]);
            }
            return crc.ToString("X4");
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
                ushort crc = initialvalue;
                int readCount;
                while ((readCount = fileStream.Read(bytes, 0, blockSize)) > 0)
                    crc = ComputeChecksum(bytes, 0, readCount, crc);
                if (fileStream.Length == 0)
                    crc = 0xFFFF;
                fileStream.Close();
                return crc.ToString("X4");
            }
            else
                return EmptyHash();
        }
    }
    public class Hash_Crc32
    {
        private readonly uint[] table = new uint[256];
        private uint polynomial = 0xEDB88320;
        private uint initialvalue = 0xFFFFFFFF;
        private const int HashSize = 32;
        public string EmptyHash()
        {
            string empty = "";
            for (int i = 0; i < HashSize / 4; i++)
                empty += "F";
            return empty;
        }
        // Create Table
        private void ComputeTable()
        {
            // Each entry is byte i run through eight right shifts, with the polynomial XORed in
            // whenever the bit shifted out is 1. For i=128, the single set bit reaches bit 0 after
            // seven shifts, so the eighth step gives 0xEDB88320.
            uint value = 0;
            for (uint i = 0; i < table.Length; ++i)
            {
                value = i;
                for (byte j = 8; j > 0; --j)
                {
                    if ((value & 1) == 1)
                        value = ((value >> 1) ^ polynomial);
                    else
                        value >>= 1;
                }
                table[i] = value;
            }
        }
        public Hash_Crc32()
        {
            ComputeTable();
        }
        public Hash_Crc32(uint polynomial, uint initialvalue)
        {
            this.polynomial = polynomial;
            this.initialvalue = initialvalue;
            ComputeTable();
        }
        /// <summary>
        /// Unlike the CRC-16 overloads, this one returns the inverted CRC. To resume over another
        /// block, the caller must pass ~result back in, as ComputeFileChecksum does.
        /// </summary>
        public uint ComputeChecksum(byte[] bytes, int index, int length, uint initialvalue)
        {
            uint crc = initialvalue;
            for (int i = index; i < length; ++i)
            {
                byte temp = (byte)((crc & 0xFF) ^ bytes[i]);
                crc = ((crc >> 8) ^ table[temp]);
            }
            return ~crc;
        }
        /// <summary>
        /// Starts at 0xFFFFFFFF and inverts at the end. For empty input the loop does nothing, and
        /// ~0xFFFFFFFF gives 00000000.
        /// </summary>
        public string ComputeChecksum(byte[] bytes)
        {
            uint crc = initialvalue;
            for (int i = 0; i < bytes.Length; ++i)
            {
                byte temp = (byte)((crc & 0xFF) ^ bytes[i]);
                crc = ((crc >> 8) ^ table[temp]);
            }
            crc = ~crc;
            return crc.ToString("X8");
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
                // Between blocks, crc holds a finished (inverted) value. It starts as
                // ~initialvalue, and each call receives ~crc, which undoes the inversion. So the
                // first block starts from initialvalue itself, and after the last block crc is
                // already the final checksum.
                uint crc = ~initialvalue;
                int readCount;
                while ((readCount = fileStream.Read(bytes, 0, blockSize)) > 0)
                    crc = ComputeChecksum(bytes, 0, readCount, ~crc);
                if (fileStream.Length == 0)
                    crc = 0xFFFFFFFF;
                fileStream.Close();
                return crc.ToString("X8");
            }
            else
                return EmptyHash();
        }
    }
}
