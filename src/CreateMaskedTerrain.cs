/*
 * Builds a terrain heightmap as a coroutine that reports progress to the loading screen and yields
 * roughly every tenth of the rows. A seeded generator picks an island mask texture, its
 * orientation and a colour channel. Two Perlin layers are blended by a third control noise and
 * scaled by that mask channel, with an optional cliff mask pulling heights toward the detailed
 * layer. After the heights are written, the painter, wreck, ambiance and tree placers are each
 * given the terrain and a seed derived from the same base seed, so one seed reproduces the whole
 * map.
 */
using UnityEngine;

/// <summary>
/// Script attached to maps that are using shared bases but different textures.
/// </summary>

[AddComponentMenu("Game/Create Masked Terrain")]
public class CreateMaskedTerrain : MonoBehaviour
{
	public Terrain terrain;
	public PaintTerrain paintTerrain;
	public PlaceTrees placeTrees;
	public PlaceShipWrecks placeShipWrecks;
	public PlaceAmbiance placeAmbiance;
	public Material waterMaterial;
	/// <summary>
	/// Candidate island shapes; one channel of one texture masks the noise heights.
	/// </summary>
	public Texture2D[] islandMasks;
	public AnimationCurve curve1;
	public AnimationCurve curve2;
	public AnimationCurve control;
	/// <summary>
	/// Orientation index for cliffMask: 0, 1 and 2 select distinct mappings, and any other value
	/// uses the last one.
	/// </summary>
	[HideInInspector] public Texture2D cliffMask;
	[HideInInspector] public int cliffRotation;
	public int seed = 123;

	/// <summary>
	/// Continue the generation sequence when enough time has been allocated.
	/// </summary>

	public System.Collections.IEnumerator ContinueGeneration (int maskLimit, float minProgress, float maxProgress, bool paintTrees)
	{
		// Reserves the top of the range for tree placement: from 0 to 1 with trees, terrain
		// progress stops at 0.8.
		float maxTerrainProgress = paintTrees ? Mathf.Lerp(minProgress, maxProgress, 0.8f) : maxProgress;

		UILoadingScreen.Show("Generating terrain...", minProgress);
		// Seeded from the seed field, so every choice below repeats for the same seed.
		RandomGenerator random = new RandomGenerator((uint)(seed + 12345));
		random.SetSeed(random.GenerateUint());
		random.SetSeed(random.GenerateUint());

		Vector3 offset = transform.position;
		Vector3 size = terrain.terrainData.size;
		int vertexWidth = terrain.terrainData.heightmapResolution;
		// World units per heightmap sample: a 1000-unit terrain with resolution 513 gives 1000 /
		// 512 ≈ 1.95.
		float invSize = size.x / (vertexWidth - 1f);

		var n0 = new LibNoise.Perlin();
		n0.Seed = seed;
		n0.Frequency = 0.0234375;
		n0.OctaveCount = 3;

		var n1 = new LibNoise.Perlin();
		n1.Seed = seed;
		n1.Frequency = 0.0234375;
		n1.OctaveCount = 6;

		var nc = new LibNoise.Perlin();
		nc.Seed = seed + 321;
		nc.Frequency = 0.03125;
		nc.OctaveCount = 2;

		bool rotate = ((random.GenerateUint() & 1) == 0);
		bool flip = ((random.GenerateUint() & 1) == 0);
		// Picks among the first min(islandMasks.Length, maskLimit) masks; both must be at least 1
		// for the modulo.
		int texture = (int)(random.GenerateUint() % Mathf.Min(islandMasks.Length, maskLimit));
		// Channel 0 to 3 indexes the mask colour as r, g, b or a.
		int channel = (int)(random.GenerateUint() & 3);

		Texture2D islands = islandMasks[texture];
		Color[] mc0 = islands.GetPixels();
		int m0x = islands.width;
		int m0y = islands.height;

		Color[] mc1 = (cliffMask != null) ? cliffMask.GetPixels() : null;
		int m1x = (cliffMask != null) ? cliffMask.width : 0;
		int m1y = (cliffMask != null) ? cliffMask.height : 0;

		float[,] heights = new float[vertexWidth, vertexWidth];
		float inv = 1f / (vertexWidth - 1);
		Color maskColor = Color.white;
		Color cliffColor = Color.black;
		float lastBreak = 0f;

		for (int y = 0; y < vertexWidth; ++y)
		{
			float fy = offset.z + invSize * y;

			for (int x = 0; x < vertexWidth; ++x)
			{
				float fx = offset.x + invSize * x;

				if (rotate)
				{
					if (flip)
					{
						maskColor = Interpolation.Sample(mc0, m0x, m0y, 1f - x * inv, y * inv);
					}
					else
					{
						maskColor = Interpolation.Sample(mc0, m0x, m0y, x * inv, y * inv);
					}
				}
				else if (flip)
				{
					// Without rotate the mask is sampled transposed, with width and height swapped
					// to match the swapped coordinates.
					maskColor = Interpolation.Sample(mc0, m0y, m0x, 1f - y * inv, x * inv);
				}
				else
				{
					maskColor = Interpolation.Sample(mc0, m0y, m0x, y * inv, x * inv);
				}

				// Perlin output of roughly -1 to 1 is mapped to 0 to 1 and clamped before shaping
				// by the curve.
				float f0 = (float)n0.GetValue(fx, 0.0, fy) * 0.5f + 0.5f;
				f0 = Mathf.Clamp01(f0);
				f0 = curve1.Evaluate(f0);

				float f1 = (float)n1.GetValue(fx, 0.0, fy) * 0.5f + 0.5f;
				f1 = Mathf.Clamp01(f1);
				f1 = curve2.Evaluate(f1);

				float ct = Mathf.Clamp01((float)nc.GetValue(fx, 0.0, fy) * 0.5f + 0.5f);
				ct = control.Evaluate(ct);
				// The control noise chooses between the smooth and detailed layers; the mask
				// channel then scales the result, so a mask value of 0 flattens the point to 0.
				ct = Mathf.Lerp(f0, f1, ct) * maskColor[channel];

				// Add cliffs
				if (cliffMask != null)
				{
					if (cliffRotation == 0)
					{
						cliffColor = Interpolation.Sample(mc1, m1x, m1y, (x * inv), 1f - (y * inv));
					}
					else if (cliffRotation == 1)
					{
						cliffColor = Interpolation.Sample(mc1, m1y, m1x, 1f - (y * inv), 1f - (x * inv));
					}
					else if (cliffRotation == 2)
					{
						cliffColor = Interpolation.Sample(mc1, m1x, m1y, 1f - (x * inv), y * inv);
					}
					else
					{
						cliffColor = Interpolation.Sample(mc1, m1y, m1x, y * inv, x * inv);
					}
					// Cliff red moves the height toward the detailed layer, and cliff green adds
					// height directly.
					ct = Mathf.Lerp(ct, f1, cliffColor.r) + cliffColor.g;
				}
				heights[y, x] = ct;
			}

			// With 513 rows a yield happens about every 52 rows, around nine times in all.
			float progress = (float)y / (float)vertexWidth;

			if (progress - lastBreak > 0.1f)
			{
				lastBreak = progress;
				UILoadingScreen.Show("Generating terrain...", Mathf.Lerp(minProgress, maxTerrainProgress, progress));
				yield return null;
			}
		}

		terrain.terrainData.SetHeights(0, 0, heights);

		UILoadingScreen.Show("Painting terrain...", maxTerrainProgress);
		yield return null;

		if (paintTerrain != null)
		{
			paintTerrain.terrain = terrain;
			paintTerrain.Repaint();
		}

		if (DrararixWater.instance != null && waterMaterial != null)
		{
			DrararixWater.instance.GetComponent<Renderer>().material = waterMaterial;
		}

		if (placeShipWrecks != null)
		{
			placeShipWrecks.terrain = terrain;
			// Distinct offsets keep the wreck and ambiance placers from sharing the terrain's
			// random sequence.
			placeShipWrecks.seed = seed + 572537;
			placeShipWrecks.Repaint();
		}

		if (placeAmbiance != null)
		{
			placeAmbiance.terrain = terrain;
			placeAmbiance.seed = seed + 28167;
			placeAmbiance.Repaint();
		}

		if (placeTrees != null)
		{
			placeTrees.terrain = terrain;
			placeTrees.seed = seed;

			// Trees receive terrain and seed either way, but are placed only when paintTrees is
			// set.
			if (paintTrees)
			{
				UILoadingScreen.Show("Placing trees...", Mathf.Lerp(minProgress, maxProgress, 0.83f));
				yield return null;

				placeTrees.Repaint();

				UILoadingScreen.Show("Merging trees...", Mathf.Lerp(minProgress, maxProgress, 0.95f));
				yield return null;
			}
		}
	}
}
