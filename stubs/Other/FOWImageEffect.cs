// Stand-in for the fog-of-war system's FOWImageEffect (third-party, can't be had here): inert, as nothing is drawn here.
using UnityEngine;

/// <summary>
/// The camera effect that would draw the fog. Inert: GameFOW only turns it on and off.
/// </summary>

public class FOWImageEffect : MonoBehaviour { }
