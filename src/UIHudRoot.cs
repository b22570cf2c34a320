using UnityEngine;

/// <summary>
/// Makes the heads-up display root and its cameras reachable from anywhere.
/// </summary>

public class UIHudRoot : MonoBehaviour
{
	static public GameObject root = null;
	static public UIHudRoot instance = null;

	public Camera gameCamera;
	public Camera uiCamera;

	void Awake()
	{
		instance = this;
		root = gameObject;
	}

	void OnDestroy()
	{
		instance = null;
		root = null;
	}
}
