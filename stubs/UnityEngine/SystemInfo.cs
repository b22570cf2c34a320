// Stand-in for UnityEngine's SystemInfo (the engine can't be had here): written from the game's calls.
// Fixed answers, so that runs repeat exactly.

namespace UnityEngine
{
/// <summary>
/// The machine's description.
/// </summary>

static public class SystemInfo
{
	static public string deviceUniqueIdentifier { get { return "0123456789abcdef0123456789abcdef"; } }
	static public string deviceName { get { return "localhost"; } }
	static public string deviceModel { get { return "PC"; } }
	static public string operatingSystem { get { return "Linux"; } }
	static public int processorCount { get { return 2; } }
	static public int systemMemorySize { get { return 4096; } }
	static public int graphicsMemorySize { get { return 512; } }
	static public string graphicsDeviceName { get { return "Stand-in"; } }
	static public int graphicsShaderLevel { get { return 30; } }
	static public bool supportsImageEffects { get { return true; } }
	static public bool supportsRenderTextures { get { return true; } }
}
}
