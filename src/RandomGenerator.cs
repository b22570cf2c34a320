/// <summary>
/// Small seedable random number generator (xorshift). The same seed always gives the same sequence,
/// which is what world, zone and town generation rely on.
/// </summary>

public class RandomGenerator
{
	uint mState = 1;

	/// <summary>
	/// Create a generator seeded from the engine's random sequence.
	/// </summary>

	public RandomGenerator () { SetSeed((uint)UnityEngine.Random.Range(1, int.MaxValue)); }

	/// <summary>
	/// Create a generator with the specified seed.
	/// </summary>

	public RandomGenerator (uint seed) { SetSeed(seed); }

	/// <summary>
	/// A string's hash that is the same in every run of the program: names, looks and private regions are seeded from it
	/// (the runtime's own string hash changes with each start).
	/// </summary>

	static public int Hash (string s)
	{
		uint h = 2166136261u;
		for (int i = 0; i < s.Length; ++i) h = (h ^ s[i]) * 16777619u;
		return (int)h;
	}

	/// <summary>
	/// Restart the sequence from the specified seed. The seed is mixed so that close seeds give unrelated sequences.
	/// </summary>

	public void SetSeed (uint seed)
	{
		seed ^= seed >> 16;
		seed *= 0x85EBCA6Bu;
		seed ^= seed >> 13;
		seed *= 0xC2B2AE35u;
		seed ^= seed >> 16;
		mState = (seed != 0) ? seed : 0x9E3779B9u;
	}

	/// <summary>
	/// Next random 32-bit value.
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
	/// Random value from 0 (inclusive) to 1 (exclusive).
	/// </summary>

	public float GenerateFloat () { return (GenerateUint() >> 8) * (1f / 16777216f); }

	/// <summary>
	/// Random value from -1 to 1.
	/// </summary>

	public float GenerateRangeFloat () { return GenerateFloat() * 2f - 1f; }

	/// <summary>
	/// Random value from 0 (inclusive) to 1 (exclusive).
	/// </summary>

	public float value { get { return GenerateFloat(); } }

	/// <summary>
	/// Random integer from 0 (inclusive) to 'max' (exclusive). Returns 0 if 'max' is not above 0.
	/// </summary>

	public int Range (int max) { return (max > 0) ? (int)(GenerateUint() % (uint)max) : 0; }

	/// <summary>
	/// Random integer from 'min' (inclusive) to 'max' (exclusive). Returns 'min' if the range is empty.
	/// </summary>

	public int Range (int min, int max) { return (max > min) ? min + Range(max - min) : min; }

	/// <summary>
	/// Random value between 'min' and 'max'.
	/// </summary>

	public float Range (float min, float max) { return min + (max - min) * GenerateFloat(); }
}
