using System.IO;
using TNet;

/// <summary>
/// A resource that a town produces or demands: how many shipments it has, their base price,
/// and when a sold-out production comes back.
/// </summary>

[System.Serializable]
public class TownResource : IBinarySerializable
{
	/// <summary>
	/// Time it takes for a sold-out production to come back, in milliseconds.
	/// </summary>

	public const long cooldownTime = 180000;

	public string name;
	public int count;
	public int basePrice;

	/// <summary>
	/// Server time in milliseconds when a sold-out production returns (0 if there is no cooldown).
	/// </summary>

	public long cooldown = 0;

	/// <summary>
	/// Simple constructor, needed for deserialization.
	/// </summary>

	public TownResource () { }

	/// <summary>
	/// Convenience constructor.
	/// </summary>

	public TownResource (string name, int count, int basePrice)
	{
		this.name = name;
		this.count = count;
		this.basePrice = basePrice;
	}

	/// <summary>
	/// Start the cooldown after which the production returns.
	/// </summary>

	public void ResetCooldown () { cooldown = TNManager.serverTime + cooldownTime; }

	/// <summary>
	/// Write the resource to the specified writer.
	/// </summary>

	public void Serialize (BinaryWriter writer)
	{
		writer.Write(name ?? "");
		writer.Write(count);
		writer.Write(basePrice);
		writer.Write(cooldown);
	}

	/// <summary>
	/// Read the resource from the specified reader.
	/// </summary>

	public void Deserialize (BinaryReader reader)
	{
		name = reader.ReadString();
		count = reader.ReadInt32();
		basePrice = reader.ReadInt32();
		cooldown = reader.ReadInt64();
	}
}
