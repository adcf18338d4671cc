/*
 * The bytes of one multiplayer packet, packed bit by bit in a Framework.BitBuffer. Built empty (or
 * cleared) it writes: Serialize(ref x) appends x. Built from received bytes it reads: Serialize(ref x)
 * overwrites x with the next value. The same calls in the same order carry the same values across.
 */
using System;
using System.Text;
using Framework;
using UnityEngine;

public class MultiplayerBuffer
{
	private BitBuffer _bits;

	public bool isReading { get; private set; }

	public bool isWriting
	{
		get { return !isReading; }
	}

	// A new array on every call: senders keep the last one to compare with the next.
	public byte[] data
	{
		get { return _bits.ToArray(); }
	}

	public MultiplayerBuffer()
	{
		_bits = new BitBuffer();
	}

	public MultiplayerBuffer(byte[] data)
	{
		_bits = new BitBuffer(data);
		isReading = true;
	}

	public void Clear()
	{
		_bits.Clear();
		isReading = false;
	}

	private uint Bits(uint v, int count)
	{
		if (isReading)
			return BitConverter.ToUInt32(_bits.Read(count, 4), 0);
		_bits.Write(BitConverter.GetBytes(v), count);
		return v;
	}

	public void Serialize(ref bool v)
	{
		if (isReading)
			v = _bits.Read();
		else
			_bits.Write(v);
	}

	public void Serialize(ref byte v) { v = (byte)Bits(v, 8); }

	public void Serialize(ref char v) { v = (char)Bits(v, 16); }

	public void Serialize(ref short v) { v = (short)Bits((ushort)v, 16); }

	public void Serialize(ref int v) { v = (int)Bits((uint)v, 32); }

	public void Serialize(ref float v) { v = BitConverter.Int32BitsToSingle((int)Bits((uint)BitConverter.SingleToInt32Bits(v), 32)); }

	public void Serialize(ref Vector3 v)
	{
		Serialize(ref v.x);
		Serialize(ref v.y);
		Serialize(ref v.z);
	}

	public void Serialize(ref Quaternion v)
	{
		Serialize(ref v.x);
		Serialize(ref v.y);
		Serialize(ref v.z);
		Serialize(ref v.w);
	}

	// A byte count (-1 for null) and the UTF-8 bytes.
	public void Serialize(ref string v)
	{
		byte[] bytes = v == null ? null : Encoding.UTF8.GetBytes(v);
		int length = bytes == null ? -1 : bytes.Length;
		Serialize(ref length);
		if (isReading)
			v = length < 0 ? null : Encoding.UTF8.GetString(_bits.Read(length * 8));
		else if (bytes != null)
			_bits.Write(bytes);
	}

	// The player's index; the reader gets its own object for that player, so identity holds.
	public void Serialize(ref MultiplayerPlayer v)
	{
		bool present = v != null;
		Serialize(ref present);
		byte index = isWriting && present ? (byte)v.playerIndex : (byte)0;
		Serialize(ref index);
		if (isReading)
			v = present ? Multiplayer.GetPlayerFromIndex(index) : null;
	}

	// A bit count and the bits.
	public void Serialize(ref MultiplayerBuffer v)
	{
		int count = v == null ? 0 : (int)v._bits.bitCount;
		Serialize(ref count);
		if (isReading)
			v = new MultiplayerBuffer(_bits.Read(count));
		else if (count > 0)
			_bits.Write(v._bits);
	}
}
