/*
 * Builds per-town production flags from a TNet DataNode for an editor component, one TownResources
 * entry per child. Each child's name is read as a fixed-width row in which an 'x' at a position
 * marks that resource as produced.
 */
using UnityEngine;
using TNet;

namespace EditorOnly
{
	[System.Serializable]
	public class TownResources
	{
		/// <summary>
		/// Number of flag characters each row must supply; Load rejects shorter names.
		/// </summary>
		public const int count = 23;

		public bool granite = true;
		public bool lumber = true;
		public bool iron = true;
		public bool coal = true;
		public bool glass = true;
		public bool tools = true;
		public bool crafts = true;
		public bool gems = true;
		public bool fish = true;
		public bool meat = true;
		public bool wheat = true;
		public bool produce = true;
		public bool spices = true;
		public bool rice = true;
		public bool salt = true;
		public bool tobacco = true;
		public bool fur = true;
		public bool leather = true;
		public bool wool = true;
		public bool silk = true;
		public bool cotton = true;
		public bool incense = true;
		public bool snakeskins = true;

		static public void Load (DataNode node, ref TownResources[] resources)
		{
			// A null or childless node leaves the caller's array untouched.
			if (node == null || node.children.size == 0)
			{
				Debug.LogError("No nodes to work with");
				return;
			}

			// The array is replaced before any row is checked, so a too-short row returns with its
			// slot and every later slot left null.
			resources = new TownResources[node.children.size];

			for (int b = 0; b < node.children.size; ++b)
			{
				DataNode dn = node.children[b];

				if (dn.name.Length < count)
				{
					Debug.LogError("At least 23 characters expected in the Production section of the Config file");
					return;
				}

				TownResources tr = new TownResources();
				resources[b] = tr;

				// Positions follow field order, from granite at 0 to snakeskins at 22. Only
				// lowercase 'x' gives true, and characters past the 23rd are ignored, so a row
				// starting "x-x" yields granite true, lumber false, iron true.
				tr.granite = (dn.name[0] == 'x');
				tr.lumber = (dn.name[1] == 'x');
				tr.iron = (dn.name[2] == 'x');
				tr.coal = (dn.name[3] == 'x');
				tr.glass = (dn.name[4] == 'x');
				tr.tools = (dn.name[5] == 'x');
				tr.crafts = (dn.name[6] == 'x');
				tr.gems = (dn.name[7] == 'x');
				tr.fish = (dn.name[8] == 'x');
				tr.meat = (dn.name[9] == 'x');
				tr.wheat = (dn.name[10] == 'x');
				tr.produce = (dn.name[11] == 'x');
				tr.spices = (dn.name[12] == 'x');
				tr.rice = (dn.name[13] == 'x');
				tr.salt = (dn.name[14] == 'x');
				tr.tobacco = (dn.name[15] == 'x');
				tr.fur = (dn.name[16] == 'x');
				tr.leather = (dn.name[17] == 'x');
				tr.wool = (dn.name[18] == 'x');
				tr.silk = (dn.name[19] == 'x');
				tr.cotton = (dn.name[20] == 'x');
				tr.incense = (dn.name[21] == 'x');
				tr.snakeskins = (dn.name[22] == 'x');
			}
		}
	}

	public class GameResourceEditor : MonoBehaviour
	{
		public TownResources[] resources;
	}
}
