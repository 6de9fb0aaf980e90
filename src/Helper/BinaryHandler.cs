using System;
using System.IO;
using System.Text;

namespace IxlaTo.Helper;

/// <summary>
/// Writes numbers and strings into an existing file at a chosen offset, in the chosen byte order.
/// </summary>
public class BinaryHandler
{
    public enum Endian
    {
        Little,
        Big
    }

    public class Writer
    {
        private readonly FileStream _stream;
        private readonly Endian _endian;

        public Writer(string path, Endian endian, long offset = 0)
        {
            _stream = new FileStream(path, FileMode.Open, FileAccess.Write);
            _endian = endian;
            _stream.Position = offset;
        }

        public void Seek(long offset) => _stream.Seek(offset, SeekOrigin.Begin);

        public void Write(byte[] data) => _stream.Write(data);

        // BitConverter gives the machine's order; it is turned round when the other order is asked for.
        private void WriteOrdered(byte[] data)
        {
            if (BitConverter.IsLittleEndian != (_endian == Endian.Little))
                Array.Reverse(data);
            _stream.Write(data);
        }

        public void WriteInt16(short value) => WriteOrdered(BitConverter.GetBytes(value));
        public void WriteInt32(int value) => WriteOrdered(BitConverter.GetBytes(value));
        public void WriteInt64(long value) => WriteOrdered(BitConverter.GetBytes(value));
        public void WriteUInt16(ushort value) => WriteOrdered(BitConverter.GetBytes(value));
        public void WriteUInt32(uint value) => WriteOrdered(BitConverter.GetBytes(value));
        public void WriteUInt64(ulong value) => WriteOrdered(BitConverter.GetBytes(value));

        /// <summary>
        /// The string's UTF-8 bytes, with no length and no terminator.
        /// </summary>
        public void WriteString(string value) => _stream.Write(Encoding.UTF8.GetBytes(value));

        /// <summary>
        /// The string as UTF-16 in the writer's byte order, with no length and no terminator.
        /// </summary>
        public void WriteUnicodeString(string value) =>
            _stream.Write((_endian == Endian.Little ? Encoding.Unicode : Encoding.BigEndianUnicode).GetBytes(value));

        public void Close() => _stream.Dispose();
    }
}
