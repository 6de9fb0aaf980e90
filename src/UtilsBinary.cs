/*
 * Provides byte helpers: two parsers turning hex text into bytes, one for plain pairs and one for
 * \x-prefixed text, plus a Boyer–Moore–Horspool search for the first offset of a byte pattern in a
 * file. FindPatternInFileAsync opens the file and runs the stream search on a pool thread. The
 * stream search reads blocks and carries the last pattern-length bytes forward, so matches
 * crossing a block border are still found. Each block is scanned by the array search using the
 * skip table from MakeBadCharArray.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace IxlaTo;

public static class UtilsBinary
{
	public static byte[] HexStringToByteArray(string hex)
	{
		if (string.IsNullOrEmpty(hex))
			throw new ArgumentException("Hex string cannot be null or empty.");

		if (hex.Length % 2 != 0)
			throw new ArgumentException("Hex string must have an even length.");

		byte[] byteArray = new byte[hex.Length / 2];
		for (int i = 0; i < hex.Length; i += 2)
		{
			// "0AFF" gives {0x0A, 0xFF}, and a non-hex pair such as "0G" makes Convert.ToByte
			// throw a FormatException.
			byteArray[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
		}
		return byteArray;
	}
	public static byte[] ParseHexString(string hexString)
	{
		// Split the string on the \x prefix into bytes
		List<byte> byteList = new List<byte>();
		string[] hexBytes = hexString.Split(new[] { "\\x" }, StringSplitOptions.RemoveEmptyEntries);

		foreach (var hexByte in hexBytes)
		{
			// Pieces that do not parse are dropped silently, so "\x0A\xZZ" yields only {0x0A}.
			if (byte.TryParse(hexByte, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte b))
			{
				byteList.Add(b);
			}
		}

		return byteList.ToArray();
	}

	public static async Task<long> FindPatternInFileAsync(string filePath, byte[] pattern)
	{
		using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
		{
			return await Task.Run(() => IndexOf(fs, pattern));
		}
	}
	public static long IndexOf(Stream s, byte[] pattern)
	{
		//https://stackoverflow.com/questions/332084/c-sharp-distinct-search-sequence-in-large-binary-stream
		const int BufferSize = 4096;
		// The buffer is at least 4096 bytes and at least twice the pattern, so each pass advances
		// pos by len - pattern.Length bytes. With a 10-byte pattern that is 4086 bytes per pass.
		var len = Math.Max(2 * pattern.Length, BufferSize);
		var badCharacters = MakeBadCharArray(pattern);
		var value = new byte[len];

		for (long pos = 0; ; pos += len - pattern.Length)
		{
			var valueLength = 0;

			if (pos == 0)
			{
				valueLength = s.Read(value, 0, value.Length);
			}
			else
			{
				// avoid borders
				Array.Copy(value, value.Length - pattern.Length, value, 0, pattern.Length);
				valueLength = pattern.Length + s.Read(value, pattern.Length, value.Length - pattern.Length);
			}

			// i counts from the buffer start, which always corresponds to file offset pos.
			var i = IndexOf(value, valueLength, pattern, badCharacters);

			if (i >= 0)
			{
				return pos + i;
			}

			// A short read is taken as the end of the stream, and the search stops with -1.
			if (valueLength < value.Length)
			{
				break;
			}
		}

		return -1;
	}
	private static int[] MakeBadCharArray(byte[] pattern)
	{
		var badCharacters = new int[256];

		for (long i = 0L; i < 256L; ++i)
		{
			badCharacters[i] = pattern.Length;
		}

		// Each byte maps to its distance from its last occurrence to the pattern's end. The final
		// pattern byte is skipped, so no shift is 0. For pattern {A,B,C}, A maps to 2, B to 1, and
		// C and all other bytes to 3.
		for (int i = 0; i < pattern.Length - 1; ++i)
		{
			badCharacters[pattern[i]] = pattern.Length - 1 - i;
		}

		return badCharacters;
	}
	private static int IndexOf(byte[] value, int valueLength, byte[] pattern, int[] badCharacters)
	{
		int i;
		// The shift is picked by the buffer byte aligned with the pattern's last position, and the
		// inner loop compares from the end backwards.
		for (int itr = 0; itr <= valueLength - pattern.Length; itr += badCharacters[value[itr + pattern.Length - 1]])
		{
			for (i = pattern.Length - 1; value[itr + i] == pattern[i]; --i)
			{
				if (i == 0)
				{
					return itr;
				}
			}
		}

		return -1;
	}
}
