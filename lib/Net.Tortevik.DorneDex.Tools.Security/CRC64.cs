using System;
using System.Security.Cryptography;

namespace Net.Tortevik.DorneDex.Tools.Security
{
	/// <summary>
	/// CRC-64 (ECMA-182 polynomial 0x42F0E1EBA9EA3693, initial value and final XOR all ones, bits
	/// reflected: the "CRC-64/XZ" variant) as a <see cref="HashAlgorithm"/> with an 8-byte hash
	/// (little-endian). Used where a short stable id of a string is needed, e.g. the ids of the
	/// folders that folder monitoring reports.
	/// </summary>
	public sealed class CRC64 : HashAlgorithm
	{
		private const ulong ReflectedPolynomial = 0xC96C5795D7870F42UL;

		private static readonly ulong[] Table = CreateTable();

		private ulong _crc;

		public CRC64()
		{
			HashSizeValue = 64;
			Initialize();
		}

		public override void Initialize()
		{
			_crc = ulong.MaxValue;
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			var crc = _crc;
			for (int i = ibStart; i < ibStart + cbSize; i++)
				crc = Table[(crc ^ array[i]) & 0xFF] ^ (crc >> 8);
			_crc = crc;
		}

		protected override byte[] HashFinal()
		{
			return BitConverter.IsLittleEndian
				? BitConverter.GetBytes(~_crc)
				: ToLittleEndian(~_crc);
		}

		private static byte[] ToLittleEndian(ulong value)
		{
			var bytes = new byte[8];
			for (int i = 0; i < 8; i++)
				bytes[i] = (byte)(value >> (8 * i));
			return bytes;
		}

		private static ulong[] CreateTable()
		{
			var table = new ulong[256];
			for (ulong i = 0; i < 256; i++)
			{
				var crc = i;
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ ReflectedPolynomial : crc >> 1;
				table[i] = crc;
			}
			return table;
		}
	}
}
