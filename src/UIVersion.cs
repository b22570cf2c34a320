using UnityEngine;

/// <summary>
/// Shows the game's version on the attached label.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UIVersion : MonoBehaviour
{
	static public string Format (int version)
	{
		string v = version.ToString();
		int len = v.Length;

		if (len == 7)
		{
			// New format
			string ver = "20" + v.Substring(0, 2);
			ver += "-" + v.Substring(2, 2);
			ver += "-" + v.Substring(4, 2);
			ver += "." + v[6];
			return ver;
		}
		return version.ToString();
	}

	void Start ()
	{
		UILabel label = GetComponent<UILabel>();
		label.text = "v." + Format(GameConfig.version);
	}
}
