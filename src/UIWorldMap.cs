using UnityEngine;
using TNet;

/// <summary>
/// World map window: one entry per zone of the world (made from 'zonePrefab', or a plain sprite with a collider),
/// tinted with its dominant faction's color, with the chosen zone highlighted and the player's zone marked.
/// Hovering an entry shows its information in the region labels.
/// </summary>

public class UIWorldMap : MonoBehaviour
{
	static public UIWorldMap instance;

	public GameObject zonePrefab;
	public float cellSize = 40f;
	public UILabel regionTitle;
	public UILabel regionInfo;
	public UILabel factionTitle;
	public UILabel factionInfo;
	public AudioClip clickSound;
	public AudioClip errorSound;

	List<UIZoneInfo> mZones = new List<UIZoneInfo>();
	int mMarked = -2;

	void OnEnable ()
	{
		instance = this;
		GameWorld.onMapChanged += Refresh;
		Refresh();
	}

	void OnDisable ()
	{
		if (instance == this) instance = null;
		GameWorld.onMapChanged -= Refresh;
	}

	/// <summary>
	/// The player's data loads after the map shows (and changes as the player travels): mark the player's zone again.
	/// </summary>

	void Update ()
	{
		if (mZones.size != 0 && MyPlayer.zoneID != mMarked) UpdatePlayerZone();
	}

	/// <summary>
	/// Create the zone entries if the world changed and update their colors.
	/// </summary>

	void Refresh ()
	{
		ZoneData[] zones = GameWorld.zones;
		if (zones == null) return;

		if (mZones.size != zones.Length)
		{
			for (int i = 0; i < mZones.size; ++i) if (mZones[i] != null) NGUITools.Destroy(mZones[i].gameObject);
			mZones.Clear();

			foreach (ZoneData z in zones)
			{
				GameObject go = (zonePrefab != null) ? NGUITools.AddChild(gameObject, zonePrefab) : NGUITools.AddChild(gameObject);
				go.name = "Zone " + z.id;
				go.transform.localPosition = new Vector3(z.x * cellSize, z.y * cellSize, 0f);
				if (go.GetComponent<Collider>() == null) go.AddComponent<BoxCollider>();

				UIZoneInfo zi = NGUITools.AddMissingComponent<UIZoneInfo>(go);
				zi.zone = z;
				zi.map = this;
				zi.button = go;
				zi.highlight = AddSprite(go, "Highlight");
				zi.player = AddSprite(go, "Player");
				NGUITools.AddMissingComponent<UISprite>(go);
				mZones.Add(zi);
			}
		}

		for (int i = 0; i < mZones.size; ++i)
		{
			UIZoneInfo zi = mZones[i];
			zi.zone = zones[i];
			UISprite sp = zi.GetComponent<UISprite>();
			sp.spriteName = zi.zone.isBlocked ? "Zone Blocked" : "Zone";
			sp.color = GameConfig.GetFactionColor(zi.zone.dominantFaction);
		}
		UpdatePlayerZone();
	}

	static UISprite AddSprite (GameObject parent, string spriteName)
	{
		Transform t = parent.transform.FindChild(spriteName);
		GameObject go = (t != null) ? t.gameObject : NGUITools.AddChild(parent);
		go.name = spriteName;
		UISprite sp = NGUITools.AddMissingComponent<UISprite>(go);
		sp.spriteName = spriteName;
		return sp;
	}

	/// <summary>
	/// Highlight the chosen zone and mark the one the player is in. Until another is chosen, a player with a faction
	/// has the zone they are in chosen.
	/// </summary>

	static public void UpdatePlayerZone ()
	{
		if (instance == null) return;
		instance.mMarked = MyPlayer.zoneID;
		int mine = (MyPlayer.myShip != null) ? GameZone.id : MyPlayer.zoneID;

		if (UIZoneInfo.chosenZoneID == -1 && mine != -1 && MyPlayer.savedFaction != -1)
		{
			UIZoneInfo.chosenZoneID = mine;
			UIPlayButton.Refresh();
		}
		int chosen = UIZoneInfo.chosenZoneID;

		for (int i = 0; i < instance.mZones.size; ++i)
		{
			UIZoneInfo zi = instance.mZones[i];
			if (zi.highlight != null) zi.highlight.enabled = (zi.zone.id == chosen);
			if (zi.player != null) zi.player.enabled = (zi.zone.id == mine);
		}
	}

	/// <summary>
	/// Show the chosen zone's information again (or nothing) once no zone is hovered.
	/// </summary>

	public void ResetRegionInfo ()
	{
		for (int i = 0; i < mZones.size; ++i)
		{
			if (mZones[i].zone.id == UIZoneInfo.chosenZoneID)
			{
				mZones[i].ShowInfo();
				return;
			}
		}
		if (regionInfo != null) regionInfo.text = string.Empty;
		if (regionTitle != null) regionTitle.text = string.Empty;
	}
}
