/// <summary>
/// Sound cell settings: the audio priorities sounds are played with (0 is the highest, 128 the default).
/// </summary>

static public class Cell
{
	static public class Flag
	{
		/// <summary>
		/// Priority of sounds that must stay hearable even when many others are playing.
		/// </summary>

		public const int Hearable = 64;
	}
}
