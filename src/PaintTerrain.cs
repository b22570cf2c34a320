using UnityEngine;

/// <summary>
/// Paints the terrain after it's generated: sand along the shore and under water, grass on the land, rock on cliffs and
/// high ground, one layer index per point of the terrain's alpha map. It also sets the color of the fog.
/// </summary>

public class PaintTerrain : MonoBehaviour
{
	public const byte Sand = 0;
	public const byte Grass = 1;
	public const byte Rock = 2;

	public Terrain terrain;

	/// <summary>
	/// World height below which the ground is sand.
	/// </summary>

	public float beachHeight = 0.75f;

	/// <summary>
	/// World height above which the ground is rock.
	/// </summary>

	public float rockHeight = 6f;

	/// <summary>
	/// Slope angle above which the ground is rock.
	/// </summary>

	public float cliffAngle = 40f;

	/// <summary>
	/// Color of the fog over the painted terrain.
	/// </summary>

	public Color fogColor = new Color(0.5f, 0.6f, 0.7f, 1f);

	/// <summary>
	/// Painted layer of each point of the alpha map, indexed [y, x].
	/// </summary>

	[System.NonSerialized] public byte[,] layers;

	/// <summary>
	/// Paint the terrain anew.
	/// </summary>

	[ContextMenu("Repaint")]
	public void Repaint ()
	{
		if (terrain == null) terrain = Terrain.activeTerrain;
		if (terrain == null) return;

		RenderSettings.fogColor = fogColor;
		TerrainData td = terrain.terrainData;
		int res = Mathf.Max(2, td.alphamapResolution);
		float offset = terrain.transform.position.y;
		float inv = 1f / (res - 1);
		layers = new byte[res, res];

		for (int y = 0; y < res; ++y)
		{
			for (int x = 0; x < res; ++x)
			{
				float u = x * inv, v = y * inv;
				float height = td.GetInterpolatedHeight(u, v) + offset;
				byte layer = Grass;
				if (height < beachHeight) layer = Sand;
				else if (height > rockHeight || td.GetSteepness(u, v) > cliffAngle) layer = Rock;
				layers[y, x] = layer;
			}
		}
	}
}
