// Prefabs: written by the host's scene builder.
using UnityEngine;

static public partial class Host
{
	static void RegisterPrefabs ()
	{
	}
}
