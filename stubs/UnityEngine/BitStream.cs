// Stand-in for the Unity engine: BitStream, what OnSerializeNetworkView writes on the owner and
// reads on the other machines. A char travels as one byte, as in Unity.
using System.IO;

namespace UnityEngine
{
	public class BitStream
	{
		BinaryReader reader;
		BinaryWriter writer;
		MemoryStream data;

		// no bytes: a stream to write; bytes: a stream to read them from
		internal BitStream(byte[] bytes)
		{
			data = bytes == null ? new MemoryStream() : new MemoryStream(bytes);
			if (bytes == null)
				writer = new BinaryWriter(data);
			else
				reader = new BinaryReader(data);
		}

		public bool isReading { get { return reader != null; } }
		public bool isWriting { get { return writer != null; } }

		internal byte[] ToArray() { return data.ToArray(); }

		public void Serialize(ref char value) { if (isWriting) writer.Write((byte)value); else value = (char)reader.ReadByte(); }
		public void Serialize(ref int value) { if (isWriting) writer.Write(value); else value = reader.ReadInt32(); }
	}
}
