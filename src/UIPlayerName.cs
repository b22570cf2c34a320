using UnityEngine;

/// <summary>
/// Display the player's name.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UIPlayerName : MonoBehaviour
{
	void OnEnable () { GetComponent<UILabel>().text = TNManager.playerName; }
}
