using System.IO;
using System.Collections.Generic;

/// <summary>
/// BinaryWriter and BinaryReader extensions intended to simplify serializing complex objects.
/// </summary>

static public class BinaryExtensions
{
	static Dictionary<byte, object[]> mTemp = new Dictionary<byte, object[]>();

	//============================================================================================================
	// Extension to TNet.Serialization, making this hack necessary. The alternative is to create a new buffer for
	// every read, which would allocate 100+ MB of RAM per second. This way the GC doesn't need to do anything.
	//============================================================================================================

	static object[] GetTempBuffer (int count)
	{
		if (count > byte.MaxValue) return new object[count];

		object[] buf;
		if (!mTemp.TryGetValue((byte)count, out buf))
		{
			buf = new object[count];
			mTemp[(byte)count] = buf;
		}
		return buf;
	}

	static int CheckCount (BinaryReader reader, int count)
	{
		if (count < 0) throw new InvalidDataException("Invalid array size: " + count);
		Stream stream = reader.BaseStream;
		if (stream.CanSeek && count > stream.Length - stream.Position) throw new EndOfStreamException();
		return count;
	}

	//------------------------------
	/// <summary>
	/// Serialize the parameter list of objects into the writer.
	/// </summary>

	static public void WriteArray (this BinaryWriter bw, params object[] objs)
	{
		TNet.Serialization.WriteInt(bw, objs.Length);
		if (objs.Length == 0) return;

		for (int i = 0, imax = objs.Length; i < imax; ++i)
			TNet.Serialization.WriteObject(bw, objs[i]);
	}

	//------------------------------
	/// <summary>
	/// Read a list of objects from the specified stream.
	/// </summary>

	static public object[] ReadArray (this BinaryReader reader)
	{
		int count = CheckCount(reader, TNet.Serialization.ReadInt(reader));
		if (count == 0) return null;
		object[] list = GetTempBuffer(count);
		for (int i = 0; i < count; ++i) list[i] = TNet.Serialization.ReadObject(reader);
		return list;
	}

	//------------------------------
	/// <summary>
	/// Read a list of objects from the specified stream.
	/// </summary>

	static public object[] ReadArray (this BinaryReader reader, object obj)
	{
		int count = CheckCount(reader, TNet.Serialization.ReadInt(reader)) + 1;
		object[] list = GetTempBuffer(count);
		list[0] = obj;
		for (int i = 1; i < count; ++i) list[i] = TNet.Serialization.ReadObject(reader);
		return list;
	}

	//------------------------------
	/// <summary>
	/// Combine the specified object and the object array. Used when sending RFCs.
	/// </summary>

	static public object[] CombineArrays (object obj, params object[] objs)
	{
		int count = objs.Length;
		object[] list = GetTempBuffer(count + 1);
		list[0] = obj;
		for (int i = 0; i < count; ++i) list[i + 1] = objs[i];
		return list;
	}
}
