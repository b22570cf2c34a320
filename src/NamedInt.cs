using System.IO;

/// <summary>
/// A named integer value, such as a stat or a resource amount. It's a class so that it can be changed in place
/// while it sits in a list.
/// </summary>

[System.Serializable]
public class NamedInt : TNet.IBinarySerializable
{
	public string name;
	public int value;

	/// <summary>
	/// Simple constructor, needed for deserialization.
	/// </summary>

	public NamedInt () { }

	/// <summary>
	/// Convenience constructor.
	/// </summary>

	public NamedInt (string name, int value)
	{
		this.name = name;
		this.value = value;
	}

	/// <summary>
	/// Write the value to the specified writer.
	/// </summary>

	public void Serialize (BinaryWriter writer)
	{
		writer.Write(name ?? "");
		writer.Write(value);
	}

	/// <summary>
	/// Read the value from the specified reader.
	/// </summary>

	public void Deserialize (BinaryReader reader)
	{
		name = reader.ReadString();
		value = reader.ReadInt32();
	}
}
