/*
 * Packs values into a growable byte list one bit at a time, lowest bit of each byte first, using
 * one bit cursor for both reads and writes. Every overload loops over the single-bit Write or
 * Read, and those advance the cursor. A separate bit count marks how far writing has reached; Seek
 * moves the cursor within it. The hash is a CRC over the whole byte list, including unused bits of
 * the last byte.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Framework
{
	// a buffer that can be written to or read from at the bit level

	public class BitBuffer
	{
        private List<byte> _buffer = null;

		private long _bitLocation = 0;	// location in the buffer, in bits
		private long _bitCount = 0;	// count of bits written, can be more than buffer size, indiates logical buffer length

		// Constructor that reads from a byte buffer
		public BitBuffer(byte[] data)
		{
            _buffer = new List<byte>(data);
            _bitLocation = 0;
			// Every input bit counts as written and the cursor starts at bit 0, ready to read; the
			// list holds a copy of data.
			_bitCount = data.Length * 8;
		}

		// construct empty buffer for writing
		public BitBuffer()
		{
            _buffer = new List<byte>();
            // Starts with one zero byte, so ToArray returns a byte even when nothing has been
            // written.
            _buffer.Add(0);
            _bitLocation = 0;
			_bitCount = 0;
		}

        private static Crc32 _crcHasher = new Crc32();

        public void Clear()
        {
            _buffer.Clear();
            _buffer.Add(0);
            _bitLocation = 0;
            _bitCount = 0;
        }

		public void Write(bool bit)
		{
			int byteNum = (int)(_bitLocation / 8L);
            if (byteNum >= _buffer.Count)
            {
                // Writing moves one bit at a time, so at most one byte is ever missing; the new
                // byte is zero.
                _buffer.Add(0);
            }
            if (bit)
            {
                int bitNum = (int)(_bitLocation % 8);
                _buffer[byteNum] |= (byte)(1 << bitNum);
            }
            else
            {
                // A bit rewritten after seeking back may have been set before.
                _buffer[byteNum] &= (byte)~(1 << (int)(_bitLocation % 8));
            }
			
			_bitLocation++;
            // Grows only past the furthest bit written so far, so rewriting after seeking back
            // keeps the length.
            if (_bitLocation > _bitCount)
            {
                _bitCount++;
            }
		}

		// always write numBits bits
		public void Write(byte data, int numBits)
		{
			for (int i = 0; i < numBits; i++)
			{
				// For example, Write(5, 3) on an empty buffer writes 1, 0, 1, giving byte 5; bits
				// beyond the eighth are written as zeros.
				Write((data >> i & 1) != 0);
			}
		}

		// just write numBits of the data
		public void Write(byte[] data, int numBits)
		{
			for (int uIndex = 0; uIndex < data.Length && numBits > 0; uIndex++)
			{
				byte uValue = data[uIndex];
				// Stops when either numBits or data runs out; two bytes with numBits 12 write the
				// first byte and the low 4 bits of the second.
				for (int i = 0; i < 8 && numBits > 0; numBits--, i++)
				{
					Write((uValue >> i & 1) != 0);
				}
			}
		}

		// write all of the data
		public void Write(byte[] data)
		{
			for (int uIndex = 0; uIndex < data.Length; uIndex++)
			{
				byte uValue = data[uIndex];
				for (int i = 0; i < 8; i++)
				{
					Write((uValue >> i & 1) != 0);
				}
			}
		}

		public void Write(BitBuffer data)
		{
			Write(data.ToArray(), (int)data.bitCount);
		}

		public bool Read()
		{
			int byteNum = (int)(_bitLocation / 8L);
            if (byteNum >= _buffer.Count)
            {
                // The cursor does not move and false is returned.
                DebugUtils.LogError("Read past end of buffer: " + _bitLocation);
                DebugUtils.LogError(StackTraceUtility.ExtractStackTrace());
                return false;
            }

			int bitNum = (int)(_bitLocation % 8);
			_bitLocation++;
			return (_buffer[byteNum] & 1 << bitNum) != 0;
		}

		public byte[] Read(int numBits)
		{
			return Read(numBits, 0);
		}

		public byte[] Read(int numBits, int minBytes)
		{
			// Bytes needed, rounded up, so 10 bits need 2; a larger minBytes pads the result with
			// zero bytes.
			int retVal = (numBits / 8) + ((numBits % 8) == 0 ? 0 : 1);
			if (retVal < minBytes)
			{
				retVal = minBytes;
			}
			byte[] buffer = new byte[retVal];
			for (int currBit = 0; currBit < numBits; currBit++)
			{
				int byteNum = currBit / 8;
				if (Read())
				{
					int bitNum = currBit % 8;
					buffer[byteNum] |= (byte)(1 << bitNum);
				}
			}
			return buffer;
		}

		public void Seek(long seekPosition)
		{
			// Seeking exactly to bitCount is allowed; anything further logs and leaves the cursor
			// unchanged.
			if (seekPosition > _bitCount)
			{
                DebugUtils.LogError("Cannot seek past end of buffer!");
                return;
            }
            _bitLocation = seekPosition;
        }

		public byte[] ToArray()
		{
            return _buffer.ToArray();
		}

		public void Dump()
		{
			DebugUtils.Log("Buffer length: " + _buffer.Count);
			DebugUtils.Log("Bit location: " + _bitLocation);

			string bufDump = string.Empty;
            foreach (byte b in _buffer)
            {
                bufDump = bufDump + (int)b + " ";
            }
            DebugUtils.Log("buf: " + bufDump);
			DebugUtils.Log("Hash: " + hash);
		}

		public long seekPosition
		{
			get
			{
				// Counts whole bytes before the cursor, so bit 13 gives 1.
				return (_bitLocation / 8);
			}
		}

		public long bitCount
		{
			get
			{
				return _bitCount;
			}
		}

		public uint hash
		{
			get
			{
                byte[] buf = _buffer.ToArray();
				return _crcHasher.ComputeChecksum(buf);
            }
		}
	}
}
