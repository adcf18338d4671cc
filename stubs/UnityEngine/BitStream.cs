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

		public void Serialize(ref bool value) { if (isWriting) writer.Write(value); else value = reader.ReadBoolean(); }
		public void Serialize(ref char value) { if (isWriting) writer.Write((byte)value); else value = (char)reader.ReadByte(); }
		public void Serialize(ref short value) { if (isWriting) writer.Write(value); else value = reader.ReadInt16(); }
		public void Serialize(ref int value) { if (isWriting) writer.Write(value); else value = reader.ReadInt32(); }
		public void Serialize(ref float value) { if (isWriting) writer.Write(value); else value = reader.ReadSingle(); }

		public void Serialize(ref Vector3 value)
		{
			Serialize(ref value.x);
			Serialize(ref value.y);
			Serialize(ref value.z);
		}

		public void Serialize(ref Quaternion value)
		{
			Serialize(ref value.x);
			Serialize(ref value.y);
			Serialize(ref value.z);
			Serialize(ref value.w);
		}

		public void Serialize(ref NetworkPlayer value) { Serialize(ref value.index); }

		public void Serialize(ref NetworkViewID value)
		{
			Serialize(ref value.ownerIndex);
			Serialize(ref value.id);
		}
	}
}
