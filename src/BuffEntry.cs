using System.IO;

/// <summary>
/// Synchronized record of a buff active on a unit: which buff, how strong, and when it expires.
/// </summary>

[System.Serializable]
public class BuffEntry : TNet.IBinarySerializable
{
	/// <summary>
	/// Name of the buff's script, such as "BuffHaste".
	/// </summary>

	public string buffName;

	/// <summary>
	/// Strength of the buff.
	/// </summary>

	public float strength;

	/// <summary>
	/// Server time in milliseconds when the buff expires. Negative means it never does, 0 means it already has.
	/// </summary>

	public long expiration;

	/// <summary>
	/// Write the entry to the specified writer.
	/// </summary>

	public void Serialize (BinaryWriter writer)
	{
		writer.Write(buffName ?? "");
		writer.Write(strength);
		writer.Write(expiration);
	}

	/// <summary>
	/// Read the entry from the specified reader.
	/// </summary>

	public void Deserialize (BinaryReader reader)
	{
		buffName = reader.ReadString();
		strength = reader.ReadSingle();
		expiration = reader.ReadInt64();
	}
}
