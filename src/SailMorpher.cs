using UnityEngine;

/// <summary>
/// Shapes a sail's cloth: the side the sail is attached by stays pinned, and the further a vertex is from it,
/// the further it may move, up to the sail's slack. Sails attached to a mast are also pinned along their top.
/// </summary>

static public class SailMorpher
{
	/// <summary>
	/// Set the cloth's skinning coefficients. Without 'calculateCoefficients' the authored distances are only scaled by
	/// the slack and the pinned side; with it they are calculated from the sail's size.
	/// </summary>

	static public void Morph (SkinnedCloth cloth, ShipSail.AnchorSide side, bool calculateCoefficients, float slack, bool hasMast)
	{
		Vector3[] verts = cloth.vertices;
		ClothSkinningCoefficient[] coeffs = cloth.coefficients;
		if (verts == null || coeffs == null || verts.Length == 0 || verts.Length != coeffs.Length) return;

		Vector3 min = verts[0], max = verts[0];

		for (int i = 1; i < verts.Length; ++i)
		{
			min = Vector3.Min(min, verts[i]);
			max = Vector3.Max(max, verts[i]);
		}

		Vector3 size = max - min;
		float extent = Mathf.Max(size.x, Mathf.Max(size.y, size.z));

		for (int i = 0; i < verts.Length; ++i)
		{
			Vector3 v = verts[i];
			float t = Distance(side, v, min, size);
			if (hasMast) t = Mathf.Min(t, Distance(ShipSail.AnchorSide.Up, v, min, size));

			if (calculateCoefficients) coeffs[i].maxDistance = t * slack * extent * 0.25f;
			else coeffs[i].maxDistance *= t * slack;
		}
		cloth.coefficients = coeffs;
	}

	/// <summary>
	/// Normalized distance (0 to 1) of the vertex from the specified side of the sail's bounds.
	/// </summary>

	static float Distance (ShipSail.AnchorSide side, Vector3 v, Vector3 min, Vector3 size)
	{
		Vector3 f = new Vector3(size.x > 0f ? (v.x - min.x) / size.x : 0f,
			size.y > 0f ? (v.y - min.y) / size.y : 0f,
			size.z > 0f ? (v.z - min.z) / size.z : 0f);

		switch (side)
		{
			case ShipSail.AnchorSide.Left: return f.x;
			case ShipSail.AnchorSide.Right: return 1f - f.x;
			case ShipSail.AnchorSide.Back: return f.z;
			case ShipSail.AnchorSide.Front: return 1f - f.z;
			case ShipSail.AnchorSide.Down: return f.y;
			case ShipSail.AnchorSide.Up: return 1f - f.y;
		}
		return 1f;
	}
}
