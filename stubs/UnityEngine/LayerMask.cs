// Stand-in for UnityEngine's LayerMask (the engine can't be had here): written from the game's calls.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A bit mask of the 32 layers, with the layer names of the project.
	/// </summary>

	[Serializable]
	public struct LayerMask
	{
		int mMask;

		/// <summary>
		/// Layer names by index (the project's layers; the host may change them).
		/// </summary>

		static public string[] names = CreateNames();

		static string[] CreateNames ()
		{
			string[] n = new string[32];
			n[0] = "Default";
			n[1] = "TransparentFX";
			n[2] = "Ignore Raycast";
			n[4] = "Water";
			n[5] = "UI";
			n[8] = "Terrain";
			n[9] = "Hull";
			n[10] = "Bird";
			for (int i = 0; i < 32; ++i) if (n[i] == null) n[i] = "";
			return n;
		}

		public int value { get { return mMask; } set { mMask = value; } }

		static public implicit operator int (LayerMask m) { return m.mMask; }
		static public implicit operator LayerMask (int i) { LayerMask m = new LayerMask(); m.mMask = i; return m; }

		/// <summary>
		/// Index of the named layer, or -1.
		/// </summary>

		static public int NameToLayer (string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			for (int i = 0; i < 32; ++i) if (names[i] == layerName) return i;
			return -1;
		}

		static public string LayerToName (int layer) { return (layer >= 0 && layer < 32) ? names[layer] : ""; }

		static public int GetMask (params string[] layerNames)
		{
			int m = 0;

			foreach (string s in layerNames)
			{
				int l = NameToLayer(s);
				if (l != -1) m |= 1 << l;
			}
			return m;
		}
	}
}
