/*
 * Builds an island heightmap and then hands the terrain to the painting and placement helpers. For
 * each heightmap vertex, two Perlin noise layers are blended by a third noise layer. The result is
 * scaled by one colour channel of a randomly chosen island mask, and can be reshaped by an
 * optional cliff mask. ContinueGeneration runs this as a coroutine that yields to refresh the
 * loading screen, while GenerateTerrain does the same work in one call. Both seed the same random
 * sequence in the same order, so a given seed picks the same mask, orientation and channel either
 * way. Sample lazily builds mCurve from terrainSize and terrainPadding on its first use.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Create a randomly generated island terrain.
/// </summary>

[AddComponentMenu("Game/Create Masked Terrain")]
public class CreateMaskedTerrain : MonoBehaviour
{
	/// <summary>
	/// Base of all randomness: the mask choice uses seed + 12345, n0 and n1 use seed, nc uses seed
	/// + 321, and the ship wreck and ambiance helpers get their own fixed offsets, so one seed
	/// reproduces the whole island.
	/// </summary>
	public int seed = 123;
	public int terrainSize = 256;
	/// <summary>
	/// Used by Sample to remap 52x52 masks, and by the tree placer to widen its area once padding *
	/// 2 exceeds 66.
	/// </summary>
	public int terrainPadding = 0;

	public Terrain terrain;
	public PaintTerrain paintTerrain;
	public PlaceTrees placeTrees;
	public PlaceShipWrecks placeShipWrecks;
	public PlaceAmbiance placeAmbiance;
	public Material waterMaterial;
	public Texture2D[] islandMasks;

	/// <summary>
	/// Shapes the 3-octave layer, while curve2 shapes the 6-octave layer and control turns the
	/// third noise into the blend weight between them; each receives a value already clamped to
	/// 0..1.
	/// </summary>
	public AnimationCurve curve1;
	public AnimationCurve curve2;
	public AnimationCurve control;

	/// <summary>
	/// Built once on the first remapped Sample call and never rebuilt, so later changes to
	/// terrainSize or terrainPadding do not affect it.
	/// </summary>
	[System.NonSerialized] AnimationCurve mCurve;
	[HideInInspector] public Texture2D cliffMask;
	[HideInInspector] public int cliffRotation = 0;

	/// <summary>
	/// Sample the buffer, remapping the coordinates to account for the terrain's padding when a small mask is used on a large terrain.
	/// </summary>

	Color Sample (Color[] buffer, int width, int height, float x, float y)
	{
		// The remap applies only to a 52x52 mask on a padded terrain larger than 256. Example:
		// terrainSize 512 and padding 64 give offset 64 / 640 = 0.1, so the curve maps 0.1 to
		// 0.1923077 and 0.9 to 0.8076923 while keeping 0 and 1 fixed.
		if (terrainSize > 256 && terrainPadding > 0 && width == 52 && height == 52)
		{
			if (mCurve == null)
			{
				float offset = (float)terrainPadding / (terrainSize + (terrainPadding * 2));
				mCurve = new AnimationCurve();
				mCurve.AddKey(0f, 0);
				mCurve.AddKey(offset, 0.1923077f);
				mCurve.AddKey(1f - offset, 0.8076923f);
				mCurve.AddKey(1, 1f);
			}

			x = Mathf.Clamp01(mCurve.Evaluate(x));
			y = Mathf.Clamp01(mCurve.Evaluate(y));
		}
		return Interpolation.Sample(buffer, width, height, x, y);
	}

	/// <summary>
	/// Figure out the new keyframe tangent flags (taken from AnimationUtility.SetKeyTangentMode).
	/// </summary>

	static int GetNewTangentKeyMode (int currentTangentMode, TangentDirection leftRight, TangentMode mode)
	{
		// The left tangent mode sits in bits 1-2 and the right in bits 3-4. -7 is ~6 and -25 is
		// ~24, which clear the old bits before the new mode is ORed in. Example: 0 with Right and
		// Linear (2) gives 2 << 3 = 16.
		int newMode = currentTangentMode;
		if (leftRight == TangentDirection.Left)
		{
			newMode &= -7;
			newMode |= (int)mode << 1;
		}
		else
		{
			newMode &= -25;
			newMode |= (int)mode << 3;
		}
		return newMode;
	}

	public enum TangentDirection
	{
		Left,
		Right
	}

	public enum TangentMode
	{
		Editable,
		Smooth,
		Linear,
		Stepped
	}

	public IEnumerator ContinueGeneration (int maskLimit, float minProgress, float maxProgress, bool paintTrees)
	{
		// Keeps the last 20% of the progress range for tree placement. Example: with 0..1 and
		// paintTrees set, heightmap rows fill 0..0.8.
		float maxTerrainProgress = (paintTrees ? Mathf.Lerp(minProgress, maxProgress, 0.8f) : maxProgress);
		UILoadingScreen.Show("Generating terrain...", minProgress);

		// Matches GenerateTerrain's seeding exactly. The later GenerateUint calls must stay in the
		// order rotate, flip, texture, channel, or the same seed picks a different mask.
		RandomGenerator random = new RandomGenerator((uint)(seed + 12345));
		random.SetSeed(random.GenerateUint());
		random.SetSeed(random.GenerateUint());

		Vector3 offset = transform.position;
		Vector3 size = terrain.terrainData.size;
		int vertexWidth = terrain.terrainData.heightmapResolution;
		float cellSize = (size.x / (vertexWidth - 1f));
		// Scales all three noise frequencies; the default of 1 gives 6/256 for n0 and n1 and 8/256
		// for nc, in world units per cycle.
		float roughness = TNManager.GetServerOption<float>("terrainRoughness", 1f);

		//------------------
		// Noise generators
		//------------------

		LibNoise.Perlin n0 = new LibNoise.Perlin();
		n0.Seed = seed;
		n0.Frequency = roughness * 6f / 256f;
		n0.OctaveCount = 3;

		LibNoise.Perlin n1 = new LibNoise.Perlin();
		n1.Seed = seed;
		n1.Frequency = roughness * 6f / 256f;
		n1.OctaveCount = 6;

		LibNoise.Perlin nc = new LibNoise.Perlin();
		nc.Seed = seed + 321;
		nc.Frequency = roughness * 8f / 256f;
		nc.OctaveCount = 2;

		//-----------------------
		// Randomly pick a mask
		//-----------------------

		bool rotate = ((random.GenerateUint() & 0x1) == 0);
		bool flip = ((random.GenerateUint() & 0x1) == 0);
		// An empty islandMasks array or a maskLimit of 0 makes the divisor zero, which throws a
		// DivideByZeroException.
		int texture = (int)(random.GenerateUint() % Mathf.Min(islandMasks.Length, maskLimit));
		// Picks 0..3, which indexes the r, g, b or a component of the sampled mask colour.
		int channel = (int)(random.GenerateUint() & 0x3);

		Texture2D islands = islandMasks[texture];
		Color[] mc0 = islands.GetPixels();
		int m0x = islands.width;
		int m0y = islands.height;

		// Without a cliff mask these arrays stay null, and the cliff branch in the loop is
		// skipped.
		Color[] mc1 = (cliffMask != null) ? cliffMask.GetPixels() : null;
		int m1x = (cliffMask != null) ? cliffMask.width : 0;
		int m1y = (cliffMask != null) ? cliffMask.height : 0;

		float[,] heights = new float[vertexWidth, vertexWidth];
		// Converts a vertex index to 0..1. Example: a resolution of 513 gives inv = 1/512, so x =
		// 512 samples u = 1.
		float inv = 1f / (vertexWidth - 1);
		Color maskColor = Color.white, cliffColor = Color.black;
		float lastBreak = 0f;

		for (int y = 0; y < vertexWidth; ++y)
		{
			float fy = offset.z + cellSize * y;

			for (int x = 0; x < vertexWidth; ++x)
			{
				float fx = offset.x + cellSize * x;

				// Mask color
				if (rotate)
				{
					// When rotate is set, the mask is read with x along u, and flip mirrors u.
					// Otherwise the width and height arguments and the coordinates are swapped to
					// transpose the mask, and flip mirrors the transposed axis.
					if (flip)
					{
						maskColor = Sample(mc0, m0x, m0y, 1f - x * inv, y * inv);
					}
					else
					{
						maskColor = Sample(mc0, m0x, m0y, x * inv, y * inv);
					}
				}
				else if (flip)
				{
					maskColor = Sample(mc0, m0y, m0x, 1f - y * inv, x * inv);
				}
				else
				{
					maskColor = Sample(mc0, m0y, m0x, y * inv, x * inv);
				}

				// Generated value
				float f0 = (float)n0.GetValue(fx, 0.0, fy) * 0.5f + 0.5f;
				// Perlin output near -1..1 was moved to 0..1 above. The clamp keeps any overshoot
				// inside the range the curve is evaluated on.
				f0 = Mathf.Clamp01(f0);
				f0 = curve1.Evaluate(f0);

				float f1 = (float)n1.GetValue(fx, 0.0, fy) * 0.5f + 0.5f;
				f1 = Mathf.Clamp01(f1);
				f1 = curve2.Evaluate(f1);

				float ct = (float)nc.GetValue(fx, 0.0, fy) * 0.5f + 0.5f;
				ct = Mathf.Clamp01(ct);
				ct = control.Evaluate(ct);

				// Example: f0 0.2, f1 0.6 and weight 0.5 give 0.4, and a mask value of 0.5 halves
				// this to 0.2; a mask value of 0 always yields height 0.
				ct = Mathf.Lerp(f0, f1, ct) * maskColor[channel];

				// Cliff mask
				if (cliffMask != null)
				{
					// Selects one of four orientations for the cliff mask; any value other than 0,
					// 1 or 2 uses the last one.
					if (cliffRotation == 0)
					{
						cliffColor = Sample(mc1, m1x, m1y, x * inv, 1.0f - y * inv);
					}
					else if (cliffRotation == 1)
					{
						cliffColor = Sample(mc1, m1y, m1x, 1.0f - y * inv, 1.0f - x * inv);
					}
					else if (cliffRotation == 2)
					{
						cliffColor = Sample(mc1, m1x, m1y, 1.0f - x * inv, y * inv);
					}
					else
					{
						cliffColor = Sample(mc1, m1y, m1x, y * inv, x * inv);
					}

					// Red pulls the height toward the detailed 6-octave layer, and green is added
					// on top. Example: r 1 and g 0.1 give f1 + 0.1.
					ct = Mathf.Lerp(ct, f1, cliffColor.r) + cliffColor.g;
				}

				// Unity's SetHeights takes the row (z) as the first index, so y comes before x
				// here.
				heights[y, x] = ct;
			}

			float progress = (float)y / vertexWidth;

			// Yields about every tenth of the rows. Example: with 513 rows, the first yield comes
			// at y = 52, since 52 / 513 ≈ 0.101 is the first value above 0.1.
			if (progress - lastBreak > 0.1f)
			{
				lastBreak = progress;
				UILoadingScreen.Show("Generating terrain...", Mathf.Lerp(minProgress, maxTerrainProgress, progress));
				yield return null;
			}
		}

		// The helpers below receive the terrain only after this call has written the new heights.
		terrain.terrainData.SetHeights(0, 0, heights);
		
		UILoadingScreen.Show("Painting terrain...", maxTerrainProgress);
		// Lets one frame render so the new loading label appears before painting starts.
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
			placeShipWrecks.seed = seed + 572537;
			// The wreck area is inset by 26 and the ambiance area by 36. Example: terrainSize 256
			// gives 230 and 220.
			placeShipWrecks.size = new Vector2(terrainSize - 26, terrainSize - 26);
			placeShipWrecks.Repaint();
		}

		if (placeAmbiance != null)
		{
			placeAmbiance.terrain = terrain;
			placeAmbiance.seed = seed + 28167;
			placeAmbiance.size = new Vector2(terrainSize - 36, terrainSize - 36);
			placeAmbiance.Repaint();
		}

		if (placeTrees != null)
		{
			// Example: padding 64 gives 128 - 66 = 62, for a tree area of 318; any padding up to
			// 33 gives 0.
			int padding = Mathf.Max(0, terrainPadding * 2 - 66);

			placeTrees.terrain = terrain;
			placeTrees.seed = seed;
			placeTrees.size = new Vector2(terrainSize + padding, terrainSize + padding);

			// Without paintTrees the tree placer is configured but not repainted, and the progress
			// range stops at maxProgress.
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

	[ContextMenu("Generate")]
	public void GenerateTerrain (int maskLimit = int.MaxValue)
	{
		// Synchronous twin of ContinueGeneration. It runs the same random calls and height loop
		// without yielding or loading-screen updates, and it always repaints the trees when a tree
		// placer is set.
		RandomGenerator random = new RandomGenerator((uint)(seed + 12345));
		random.SetSeed(random.GenerateUint());
		random.SetSeed(random.GenerateUint());

		Vector3 offset = transform.position;
		Vector3 size = terrain.terrainData.size;
		int vertexWidth = terrain.terrainData.heightmapResolution;
		float cellSize = (size.x / (vertexWidth - 1f));
		float roughness = TNManager.GetServerOption<float>("terrainRoughness", 1f);

		//------------------
		// Noise generators
		//------------------

		LibNoise.Perlin n0 = new LibNoise.Perlin();
		n0.Seed = seed;
		n0.Frequency = roughness * 6f / 256f;
		n0.OctaveCount = 3;

		LibNoise.Perlin n1 = new LibNoise.Perlin();
		n1.Seed = seed;
		n1.Frequency = roughness * 6f / 256f;
		n1.OctaveCount = 6;

		LibNoise.Perlin nc = new LibNoise.Perlin();
		nc.Seed = seed + 321;
		nc.Frequency = roughness * 8f / 256f;
		nc.OctaveCount = 2;

		//-----------------------
		// Randomly pick a mask
		//-----------------------

		bool rotate = ((random.GenerateUint() & 0x1) == 0);
		bool flip = ((random.GenerateUint() & 0x1) == 0);
		int texture = (int)(random.GenerateUint() % Mathf.Min(maskLimit, islandMasks.Length));
		int channel = (int)(random.GenerateUint() & 0x3);

		Texture2D islands = islandMasks[texture];
		Color[] mc0 = islands.GetPixels();
		int m0x = islands.width;
		int m0y = islands.height;

		Color[] mc1 = (cliffMask != null) ? cliffMask.GetPixels() : null;
		int m1x = (cliffMask != null) ? cliffMask.width : 0;
		int m1y = (cliffMask != null) ? cliffMask.height : 0;

		float[,] heights = new float[vertexWidth, vertexWidth];
		float inv = 1f / (vertexWidth - 1);
		Color maskColor = Color.white, cliffColor = Color.black;

		for (int y = 0; y < vertexWidth; ++y)
		{
			float fy = offset.z + cellSize * y;

			for (int x = 0; x < vertexWidth; ++x)
			{
				float fx = offset.x + cellSize * x;

				// Mask color
				if (rotate)
				{
					if (flip)
					{
						maskColor = Sample(mc0, m0x, m0y, 1f - x * inv, y * inv);
					}
					else
					{
						maskColor = Sample(mc0, m0x, m0y, x * inv, y * inv);
					}
				}
				else if (flip)
				{
					maskColor = Sample(mc0, m0y, m0x, 1f - y * inv, x * inv);
				}
				else
				{
					maskColor = Sample(mc0, m0y, m0x, y * inv, x * inv);
				}

				// Generated value
				float f0 = (float)n0.GetValue(fx, 0.0, fy) * 0.5f + 0.5f;
				f0 = Mathf.Clamp01(f0);
				f0 = curve1.Evaluate(f0);

				float f1 = (float)n1.GetValue(fx, 0.0, fy) * 0.5f + 0.5f;
				f1 = Mathf.Clamp01(f1);
				f1 = curve2.Evaluate(f1);

				float ct = (float)nc.GetValue(fx, 0.0, fy) * 0.5f + 0.5f;
				ct = Mathf.Clamp01(ct);
				ct = control.Evaluate(ct);

				ct = Mathf.Lerp(f0, f1, ct) * maskColor[channel];

				// Cliff mask
				if (cliffMask != null)
				{
					if (cliffRotation == 0)
					{
						cliffColor = Sample(mc1, m1x, m1y, x * inv, 1.0f - y * inv);
					}
					else if (cliffRotation == 1)
					{
						cliffColor = Sample(mc1, m1y, m1x, 1.0f - y * inv, 1.0f - x * inv);
					}
					else if (cliffRotation == 2)
					{
						cliffColor = Sample(mc1, m1x, m1y, 1.0f - x * inv, y * inv);
					}
					else
					{
						cliffColor = Sample(mc1, m1y, m1x, y * inv, x * inv);
					}

					ct = Mathf.Lerp(ct, f1, cliffColor.r) + cliffColor.g;
				}

				heights[y, x] = ct;
			}
		}

		terrain.terrainData.SetHeights(0, 0, heights);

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
			placeShipWrecks.seed = seed + 572537;
			placeShipWrecks.size = new Vector2(terrainSize - 26, terrainSize - 26);
			placeShipWrecks.Repaint();
		}

		if (placeAmbiance != null)
		{
			placeAmbiance.terrain = terrain;
			placeAmbiance.seed = seed + 28167;
			placeAmbiance.size = new Vector2(terrainSize - 36, terrainSize - 36);
			placeAmbiance.Repaint();
		}

		if (placeTrees != null)
		{
			int padding = Mathf.Max(0, terrainPadding * 2 - 66);

			placeTrees.terrain = terrain;
			placeTrees.seed = seed;
			placeTrees.size = new Vector2(terrainSize + padding, terrainSize + padding);
			placeTrees.Repaint();
		}
	}
}
