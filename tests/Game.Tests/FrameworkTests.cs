/*
 * The framework's bit buffer and checksum.
 */
using Framework;
using Xunit;

/// <summary>
/// Checks that Framework's BitBuffer reads back each write overload in order and rewrites bits
/// after Seek, and that Crc32 gives the standard check value.
/// </summary>
public class FrameworkTests
{
	[Fact]
	public void BitBufferReadsBackEachOverloadInOrder()
	{
		BitBuffer buffer = new BitBuffer();
		buffer.Write(true);
		buffer.Write((byte)5, 3);
		buffer.Write(new byte[] { 0xAB, 0x0F }, 12);
		buffer.Write(new byte[] { 0x3C });
		BitBuffer inner = new BitBuffer();
		inner.Write((byte)2, 2);
		buffer.Write(inner);
		// The total is 26 bits: 1 for the bool, then 3, 12, 8 for the whole byte, and 2 copied
		// from inner.
		Assert.Equal(1 + 3 + 12 + 8 + 2, buffer.bitCount);

		BitBuffer reader = new BitBuffer(buffer.ToArray());
		Assert.True(reader.Read());
		Assert.Equal(new byte[] { 5 }, reader.Read(3));
		Assert.Equal(new byte[] { 0xAB, 0x0F }, reader.Read(12));
		// Read(8, 2) returns two bytes: the eight bits in the first and 0 in the second.
		Assert.Equal(new byte[] { 0x3C, 0 }, reader.Read(8, 2));
		Assert.Equal(new byte[] { 2 }, reader.Read(2));
	}

	[Fact]
	public void BitBufferSeekRewritesWithinWhatWasWritten()
	{
		BitBuffer buffer = new BitBuffer();
		buffer.Write((byte)0, 8);
		buffer.Write((byte)0, 8);
		uint emptyHash = buffer.hash;

		buffer.Seek(8);
		buffer.Write((byte)0x81, 8);
		Assert.Equal(16, buffer.bitCount);
		// seekPosition counts bytes, so the 16 bits end at 2.
		Assert.Equal(2, buffer.seekPosition);
		Assert.NotEqual(emptyHash, buffer.hash);

		buffer.Seek(17);
		// A seek past the 16 written bits leaves the position at 2.
		Assert.Equal(2, buffer.seekPosition);
		buffer.Seek(8);
		Assert.Equal(new byte[] { 0x81 }, buffer.Read(8));

		// a rewrite clears the bits that were set
		buffer.Seek(8);
		buffer.Write((byte)0x01, 8);
		buffer.Seek(8);
		Assert.Equal(new byte[] { 0x01 }, buffer.Read(8));
	}

	[Fact]
	public void Crc32MatchesTheStandardCheckValue()
	{
		Crc32 crc = new Crc32();
		Assert.Equal(0xCBF43926u, crc.ComputeChecksum(System.Text.Encoding.ASCII.GetBytes("123456789")));
		// Empty input gives 0.
		Assert.Equal(0u, crc.ComputeChecksum(new byte[0]));
	}
}
