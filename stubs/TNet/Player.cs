// Stand-in for TNet's Player (TNet can't be had here): a small working replacement written from the game's calls.

namespace TNet
{
	/// <summary>
	/// A player connected to the server: its id, its name and the data it shares with the others.
	/// </summary>

	public class Player
	{
		/// <summary>
		/// Unique id given by the server (1 for the offline player).
		/// </summary>

		public int id = 1;

		/// <summary>
		/// The player's name.
		/// </summary>

		public string name = "Guest";

		/// <summary>
		/// Data shared with the other players (a DataNode, as the game keeps it).
		/// </summary>

		public object data;

		/// <summary>
		/// Whether this player stands for a remote one (added by the `join` verb): what is sent to it is printed.
		/// </summary>

		public bool isRemote = false;

		public Player () { }
		public Player (int id, string name) { this.id = id; this.name = name; }

		/// <summary>
		/// The shared data as a DataNode (created if there is none yet).
		/// </summary>

		public DataNode dataNode
		{
			get
			{
				DataNode node = data as DataNode;

				if (node == null)
				{
					node = new DataNode("Version");
					data = node;
				}
				return node;
			}
			set { data = value; }
		}

		public override string ToString () { return name + " (" + id + ")"; }
	}
}
