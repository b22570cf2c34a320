// Stand-in for the standard assets' ImageEffectBase and Bloom (camera image effects; can't be had here): inert components,
// written from GrayscaleEffect's and GameBloom's use of them.
using UnityEngine;

/// <summary>
/// Base of a camera image effect: its shader and the material it draws with. Nothing is drawn here.
/// </summary>

public class ImageEffectBase : MonoBehaviour
{
	public Shader shader;

	/// <summary>
	/// The material the effect draws with. No shader is compiled here, so it stays whatever the host sets.
	/// </summary>

	public Material material;
}

/// <summary>
/// The bloom camera effect. Inert: GameBloom only turns it on and off.
/// </summary>

public class Bloom : MonoBehaviour { }
