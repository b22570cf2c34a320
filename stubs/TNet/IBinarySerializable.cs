// Stand-in for TNet's IBinarySerializable and IDataNodeSerializable (TNet can't be had here): a small working replacement written from the game's calls.
using System.IO;

namespace TNet
{
	/// <summary>
	/// A class that writes and reads itself in binary. Serialization.WriteObject/ReadObject use it (the class needs a parameterless constructor).
	/// </summary>

	public interface IBinarySerializable
	{
		void Serialize (BinaryWriter writer);
		void Deserialize (BinaryReader reader);
	}

	/// <summary>
	/// A class that writes and reads itself as DataNode children. DataNode's text form and Get&lt;T&gt; use it.
	/// </summary>

	public interface IDataNodeSerializable
	{
		void Serialize (DataNode node);
		void Deserialize (DataNode node);
	}
}
