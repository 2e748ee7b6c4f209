/// <summary>
/// Deterministic random number generator (xorshift32): the same seed gives the same sequence on every machine.
/// </summary>

public class RandomGenerator
{
	uint mState;

	/// <summary>
	/// Generator with the fixed default seed (0); callers set their own with SetSeed.
	/// </summary>

	public RandomGenerator () { SetSeed(0); }

	public RandomGenerator (uint seed) { SetSeed(seed); }

	/// <summary>
	/// Restart the sequence from the seed. The seed is scrambled so that nearby seeds give unrelated sequences.
	/// </summary>

	public void SetSeed (uint seed)
	{
		uint x = seed * 2654435761u + 0x9E3779B9u;
		x ^= x >> 16;
		x *= 0x85EBCA6Bu;
		x ^= x >> 13;
		x *= 0xC2B2AE35u;
		x ^= x >> 16;
		mState = (x != 0) ? x : 0x6C078965u;
	}

	/// <summary>
	/// Next raw 32-bit value.
	/// </summary>

	public uint GenerateUint ()
	{
		uint x = mState;
		x ^= x << 13;
		x ^= x >> 17;
		x ^= x << 5;
		mState = x;
		return x;
	}

	/// <summary>
	/// Random value from 0 (included) to 1 (excluded).
	/// </summary>

	public float value { get { return (GenerateUint() >> 8) * (1f / 16777216f); } }

	/// <summary>
	/// Random float between a and b (a may be above b).
	/// </summary>

	public float Range (float a, float b) { return a + (b - a) * value; }

	/// <summary>
	/// Random int from 0 to max, max excluded. 0 when max is 0 or less.
	/// </summary>

	public int Range (int max) { return Range(0, max); }

	/// <summary>
	/// Random int from min to max, max excluded. min when max isn't above min.
	/// </summary>

	public int Range (int min, int max)
	{
		if (max <= min) return min;
		ulong span = (ulong)((long)max - min);
		return (int)(min + (long)((GenerateUint() * span) >> 32));
	}
}
