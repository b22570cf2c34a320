// Stand-in for TNet's Packet codes (TNet can't be had here): a small working replacement written from the game's calls.

namespace TNet
{
	/// <summary>
	/// Requests that a client sends to the server with TNManager.BeginSend/EndSend. The server stand-in reads them in TNServerInstance.
	/// </summary>

	public enum Packet : byte
	{
		Empty,
		/// <summary>
		/// Numbered by this order alone; in TNet, other codes come before RequestKick.
		/// </summary>
		RequestKick,
		RequestBan,
		RequestUnban,
		RequestCreateAdmin,
		RequestLogPlayers,
		RequestSetChannelData,
	}
}
