using UnityEngine;
using TNet;

/// <summary>
/// Minimap of the zone: a marker (made from 'markerPrefab', showing the unit's map icon) for each unit that is visible
/// on the map, placed over a square of 'size' pixels that covers the terrain.
/// </summary>

public class UIMinimap : MonoBehaviour
{
	static List<UIMinimap> mList = new List<UIMinimap>();

	public float size = 200f;

	/// <summary>
	/// A unit's marker: a sprite with the atlas of the map icons, at the marker's size.
	/// </summary>

	public UISprite markerPrefab;

	System.Collections.Generic.Dictionary<GameUnit, UISprite> mMarkers = new System.Collections.Generic.Dictionary<GameUnit, UISprite>();

	void OnEnable () { mList.Add(this); }
	void OnDisable () { mList.Remove(this); Clear(); }

	/// <summary>
	/// Make every minimap's markers again (after a change of graphics quality).
	/// </summary>

	static public void RebuildTextures ()
	{
		// The markers are made again by the next Update.
		for (int i = 0; i < mList.size; ++i) mList[i].Clear();
	}

	void Clear ()
	{
		foreach (UISprite sp in mMarkers.Values) if (sp != null) NGUITools.Destroy(sp.gameObject);
		mMarkers.Clear();
	}

	void Update ()
	{
		Terrain ter = Terrain.activeTerrain;
		if (ter == null) return;
		Vector3 origin = ter.transform.position;
		Vector3 extent = ter.terrainData.size;

		for (int i = 0; i < GameUnit.list.size; ++i)
		{
			GameUnit unit = GameUnit.list[i];
			if (unit == null) continue;
			UISprite sp;
			mMarkers.TryGetValue(unit, out sp);

			// Also true for a destroyed marker, which is then made again.
			if (sp == null)
			{
				GameObject go = NGUITools.AddChild(gameObject, markerPrefab.gameObject);
				go.name = unit.name;
				sp = go.GetComponent<UISprite>();
				mMarkers[unit] = sp;
			}
			sp.spriteName = unit.mapIcon;
			sp.enabled = unit.isVisibleOnTheMap;
			Vector3 pos = unit.position - origin;
			// The terrain spans -size/2..size/2 around this object. With origin 0, extent 1000 and
			// size 200, a unit at x 750, z 250 sits at (50, -50).
			sp.transform.localPosition = new Vector3((pos.x / extent.x - 0.5f) * size, (pos.z / extent.z - 0.5f) * size, 0f);
		}

		// Remove the markers of the units that are gone
		System.Collections.Generic.List<GameUnit> gone = null;

		// Gone units are collected first because the dictionary can't change while it is
		// enumerated.
		foreach (GameUnit unit in mMarkers.Keys)
		{
			if (unit != null && GameUnit.list.Contains(unit)) continue;
			if (gone == null) gone = new System.Collections.Generic.List<GameUnit>();
			gone.Add(unit);
		}

		if (gone != null)
		{
			foreach (GameUnit unit in gone)
			{
				if (mMarkers[unit] != null) NGUITools.Destroy(mMarkers[unit].gameObject);
				mMarkers.Remove(unit);
			}
		}
	}
}
