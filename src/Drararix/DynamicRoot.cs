/*
 * Pools game objects under one root transform. Create finds an Entry by prefab object or resource
 * path, reuses a deactivated instance from that entry's list if it has one, and otherwise
 * instantiates a new one; either way it then positions, parents and activates the object. Destroy
 * deactivates the object, moves it under the root and pushes it onto the entry found by the
 * object's name, so pooling works only while instances keep the name Create gave them. Two
 * dictionaries map prefabs and names to indices into mList, and no code here removes entries, so
 * those indices stay valid. Delayed destroys are queued with a due time and drained by
 * PeriodicCleanup every 0.2 seconds.
 */
using UnityEngine;
using TNet;
using System.Collections.Generic;


namespace Drararix
{
	/// <summary>
	/// This gameObject acts as a root for dynamically instantiated game objects.
	/// Destroyed objects are deactivated and kept here so that they can be reused
	/// the next time the same prefab is created.
	/// </summary>

	public class DynamicRoot : MonoBehaviour
	{
		#region Singleton
		static DynamicRoot mInst;
		public static DynamicRoot instance
		{
			get
			{
				if (mInst == null)
				{
					GameObject go = new GameObject("Dynamic Root");
					mInst = go.AddComponent<DynamicRoot>();
				}
				return mInst;
			}
		}

		/// <summary>
		/// Parent all previously instantiated dynamic roots to this one.
		/// </summary>

		void Awake ()
		{
			mTrans = transform;

			// A newer root takes over the children of the existing one and destroys it. The loop
			// always reads child 0 because each reparenting removes that child from the old root
			// and lowers childCount.
			if (mInst != null && mInst != this)
			{
				Transform root = mInst.transform;
				Transform myTrans = mTrans;

				while (root.childCount > 0)
				{
					Transform child = root.GetChild(0);
					child.parent = myTrans;
				}

				Object.Destroy(mInst.gameObject);
			}

			mInst = this;
			InvokeRepeating("PeriodicCleanup", 0.2f, 0.2f);
		}

		void OnDestroy ()
		{
			// When Awake replaces a root, mInst already points at the new one by the time the old
			// one is destroyed, so the replaced root skips this and leaves the shared tables
			// intact.
			if (mInst == this)
			{
				mInst = null;
				mNameToIndex.Clear();
				mPrefabToIndex.Clear();
				mList.Release();
				Resources.UnloadUnusedAssets();
			}
		}
		#endregion

		/// <summary>
		/// Each entry records the original prefab and a list of object instances.
		/// </summary>

		public class Entry
		{
			public Object prefab;
			public BetterList<GameObject> list;
		}

		Transform mTrans;
		Dictionary<Object, int> mPrefabToIndex = new Dictionary<Object, int>();
		Dictionary<string, int> mNameToIndex = new Dictionary<string, int>();
		BetterList<Entry> mList = new BetterList<Entry>();

		int GetIndex (GameObject prefab)
		{
			int index;
			return mPrefabToIndex.TryGetValue(prefab, out index) ? index : -1;
		}

		int GetIndex (string prefabName)
		{
			int index;
			return mNameToIndex.TryGetValue(prefabName, out index) ? index : -1;
		}

		/// <summary>
		/// Returns null only for a null object. Otherwise it tries the dictionary, then a linear
		/// scan whose hit it caches, and finally creates an entry registered under both the object
		/// and its name.
		/// </summary>
		Entry GetEntry (Object obj)
		{
			if (obj == null) return null;

			int index;

			if (mPrefabToIndex.TryGetValue(obj, out index))
			{
				return mList[index];
			}

			for (int i = 0; i < mList.size; ++i)
				if (mList[i].prefab == obj)
				{
					mPrefabToIndex[obj] = i;
					return mList[i];
				}

			Entry ent = new Entry();
			ent.prefab = obj;
			ent.list = new BetterList<GameObject>();

			mNameToIndex[obj.name] = mList.size;
			mPrefabToIndex[obj] = mList.size;
			mList.Add(ent);
			return ent;
		}

		/// <summary>
		/// Tries the exact name, then the name with "Prefabs/" prepended, then a scan by prefab
		/// name, and only then Resources.Load. For example, "Ship" finds an entry registered as
		/// "Prefabs/Ship". A failed load still creates an entry with a null prefab, so later
		/// lookups of that path do not load again.
		/// </summary>
		Entry GetEntry (string path)
		{
			int index;

			if (mNameToIndex.TryGetValue(path, out index))
			{
				return mList[index];
			}

			if (mNameToIndex.TryGetValue("Prefabs/" + path, out index))
			{
				return mList[index];
			}

			for (int i = 0; i < mList.size; ++i)
			{
				Entry e = mList[i];

				if (e.prefab != null && e.prefab.name == path)
				{
					mNameToIndex[path] = i;
					return mList[i];
				}
			}

			GameObject prefab = Resources.Load(path, typeof(GameObject)) as GameObject;

			if (prefab == null)
			{
				Debug.LogError("Unable to load '" + path + "' from the Resources folder", this);
			}

			Entry newEnt = new Entry();
			newEnt.prefab = prefab;
			newEnt.list = new BetterList<GameObject>();

			mNameToIndex[path] = mList.size;
			if (prefab != null) mPrefabToIndex[prefab] = mList.size;
			mList.Add(newEnt);
			return newEnt;
		}

		public static GameObject CreateEmpty (string childName)
		{
			return new GameObject(childName) { transform = { parent = instance.mTrans } };
		}

		public static GameObject Create (Object obj) { return Create(instance.mTrans, obj, Vector3.zero, Quaternion.identity); }

		public static GameObject Create (Object obj, Vector3 pos, Quaternion rot, bool resetTween = false)
		{
			return Create(instance.mTrans, obj, pos, rot, resetTween);
		}

		static GameObject Create (Transform parent, Object obj)
		{
			return Create(parent, obj, Vector3.zero, Quaternion.identity);
		}

		/// <summary>
		/// Returns null for a null object. The check on go treats a pooled instance destroyed
		/// elsewhere as missing and instantiates a replacement. An object that is not a GameObject
		/// produces an empty object named after it.
		/// </summary>
		static GameObject Create (Transform parent, Object obj, Vector3 pos, Quaternion rot, bool resetTween = false)
		{
			GameObject go = null;

			if (obj != null)
			{
				Entry ent = instance.GetEntry(obj);

				if (ent != null && ent.list.size > 0)
				{
					go = ent.list.Pop();
				}

				if (!go)
				{
					if (obj is GameObject)
					{
						go = Instantiate(obj, pos, rot) as GameObject;
						go.name = obj.name;
					}
					else
					{
						go = new GameObject(obj.name);
					}
				}

				Transform t = go.transform;
				t.position = pos;
				t.rotation = rot;
				t.parent = parent;
				go.SetActive(true);

				// Reset the tween
				if (resetTween)
				{
					UITweener tw = go.GetComponent<UITweener>();

					if (tw != null)
					{
						tw.ResetToBeginning();
						tw.PlayForward();
					}
				}
			}
			return go;
		}

		public static GameObject Create (string path) { return Create(instance.mTrans, path, Vector3.zero, Quaternion.identity); }

		public static GameObject Create (string path, Vector3 pos, Quaternion rot)
		{
			return Create(instance.mTrans, path, pos, rot);
		}

		static GameObject Create (Transform parent, string path)
		{
			return Create(parent, path, Vector3.zero, Quaternion.identity);
		}

		/// <summary>
		/// An empty path or an unloadable prefab yields an empty object named after the path, not
		/// null.
		/// </summary>
		static GameObject Create (Transform parent, string path, Vector3 pos, Quaternion rot)
		{
			GameObject go = null;

			if (!string.IsNullOrEmpty(path))
			{
				Entry ent = instance.GetEntry(path);

				if (ent != null && ent.prefab != null)
				{
					if (ent.list.size > 0)
					{
						go = ent.list.Pop();
					}

					if (!go)
					{
						go = Instantiate(ent.prefab, pos, rot) as GameObject;
						go.name = path;
					}
				}
				else go = new GameObject(path);
			}
			else go = new GameObject(path);

			Transform t = go.transform;
			t.position = pos;
			t.rotation = rot;
			t.parent = parent;
			go.SetActive(true);
			return go;
		}

		public static void Destroy (GameObject go)
		{
			if (go)
			{
				go.SetActive(false);
				go.transform.parent = instance.mTrans;
				Entry ent = mInst.GetEntry(go.name);

				// Refusing duplicates stops one instance from being handed out twice by later
				// Create calls.
				if (ent.list.Contains(go))
				{
					Debug.LogError("Item already present", go);
					return;
				}
				ent.list.Add(go);
			}
		}

		class DelayedDestroy
		{
			public GameObject go;
			public float time;
		}

		/// <summary>
		/// These lists are static and shared. mUnused recycles records so that repeated delayed
		/// destroys do not allocate.
		/// </summary>
		static TNet.List<DelayedDestroy> mDelayed = new TNet.List<DelayedDestroy>();
		static TNet.List<DelayedDestroy> mUnused = new TNet.List<DelayedDestroy>();

		public static void Destroy (GameObject go, float delay)
		{
			DelayedDestroy dd = mUnused.Pop() ?? new DelayedDestroy();
			dd.go = go;
			dd.time = Time.time + delay;
			mDelayed.Add(dd);
		}

		void PeriodicCleanup ()
		{
			float time = Time.time;

			for (int i = 0; i < mDelayed.size; )
			{
				DelayedDestroy dd = mDelayed[i];

				// i advances only when nothing is removed, because RemoveAt shifts the next record
				// into slot i. A delay of 1 at time 10 is due at 11 and is released on the first
				// tick after that, up to 0.2 s late.
				if (dd.time < time)
				{
					Destroy(dd.go);
					dd.go = null;
					mUnused.Add(dd);
					mDelayed.RemoveAt(i);
				}
				else ++i;
			}
		}
	}
}
