// Stand-in for TNet's ObsInt (TNet can't be had here): a small working replacement written from the game's calls.

namespace TNet
{
	/// <summary>
	/// An integer kept in memory in a scrambled form ('obscured'); 'revealed' is its real value.
	/// </summary>

	[System.Serializable]
	public struct ObsInt
	{
		const int mKey = 0x5A3C96E1;

		/// <summary>
		/// The scrambled form, as it is stored and serialized.
		/// </summary>

		public int obscured;

		public ObsInt (int value) { obscured = value ^ mKey; }

		/// <summary>
		/// The real value.
		/// </summary>

		public int revealed { get { return obscured ^ mKey; } set { obscured = value ^ mKey; } }

		static public implicit operator int (ObsInt o) { return o.revealed; }
		static public implicit operator ObsInt (int v) { return new ObsInt(v); }

		public override string ToString () { return revealed.ToString(System.Globalization.CultureInfo.InvariantCulture); }
	}
}
