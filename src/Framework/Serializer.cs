using System;
using System.Text;
using UnityEngine;

using System.Xml.Serialization;



namespace Framework
{
	/// <summary>
	/// Provides a table-driven CRC-32 checksum over byte arrays and three field attributes that
	/// carry serialization settings such as bit counts. The attributes only store the values given
	/// to their constructors; the checksum class needs no call order beyond construction, which
	/// builds its lookup table.
	/// </summary>
	public class Crc32
	{
		uint[] table;

		public Crc32() 
		{
			uint poly = 0xedb88320;
			table = new uint[256];
			uint temp = 0;
			// Each entry is byte i shifted right eight times, xoring in the polynomial whenever
			// the bit shifted out is 1.
			for (uint i = 0; i < table.Length; ++i) 
			{
				temp = i;
				for (int j = 8; j > 0; --j) 
				{
					if ((temp & 1) == 1) 
					{
						temp = (uint)((temp >> 1) ^ poly);
					}
					else 
					{
						temp >>= 1;
					}
				}
				table[i] = temp;
			}
		}
		
		public uint ComputeChecksum(byte[] bytes) 
		{
			// The register starts as all ones and is inverted at the end. Each input byte, xored
			// with the register's low byte, selects a table entry. An empty array returns
			// ~0xffffffff = 0.
			uint crc = 0xffffffff;
			for (int i = 0; i < bytes.Length; ++i) 
			{
				byte index = (byte)(((crc) & 0xff) ^ bytes[i]);
				crc = (uint)((crc >> 8) ^ table[index]);
			}
			return ~crc;
		}
		
		public byte[] ComputeChecksumBytes(byte[] bytes) 
		{
			// BitConverter writes in the machine's byte order, so the four bytes differ between
			// little- and big-endian platforms.
			return BitConverter.GetBytes(ComputeChecksum(bytes));
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class BitPrecision : Attribute
	{
		public int numBits;
		public BitPrecision(int bits)
		{
			numBits = bits;
		}
	}
	
	[AttributeUsage(AttributeTargets.Field)]
	public class CompressedEnum : Attribute
	{}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeAsFixed : Attribute
	{
		// the minimum 
		public float min;
		
		// the maximum
		public float max;
		
		// the number of bits
		public int numBits;

		public SerializeAsFixed(int bits)
		{
			numBits = bits;
			max = (1<<bits) - 1;
			min = -max;
		}
	}
}
