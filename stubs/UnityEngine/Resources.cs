// Stand-in for UnityEngine's Resources (the engine can't be had here): written from the game's calls.
// Load finds a prefab registered by the host (Engine.RegisterPrefab), else a file under Resources/ beside the program
// (copied there from src/Resources): .txt/.bytes/... as TextAsset, .png/.jpg as Texture2D. Missing art is a blank placeholder.

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
/// <summary>
/// Assets by path.
/// </summary>

static public class Resources
{
	static readonly string[] mTextExt = { ".txt", ".bytes", ".xml", ".json", ".csv", ".html", ".htm", ".yaml", ".fnt" };
	static readonly string[] mImageExt = { ".png", ".jpg", ".jpeg" };

	/// <summary>
	/// Folder of the resource files.
	/// </summary>

	static internal string folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

	/// <summary>
	/// The asset at the path (a prefab, text or image), or null.
	/// </summary>

	static public Object Load (string path) { return Load(path, typeof(Object)); }

	/// <summary>
	/// The asset at the path as the given type. Missing art (textures, materials, sounds...) is a blank placeholder.
	/// </summary>

	static public Object Load (string path, Type type)
	{
		if (path == null) return null;
		if (type == null) type = typeof(Object);
		path = path.Replace('\\', '/');

		// Prefabs registered by the host
		GameObject prefab = Engine.GetPrefab(path);

		if (prefab != null)
		{
			if (type.IsAssignableFrom(typeof(GameObject))) return prefab;
			if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
		}

		// Files and placeholders are loaded once: the same path gives the same asset
		string key = path + "|" + type.FullName;
		Object asset;
		if (mCache.TryGetValue(key, out asset) && asset) return asset;

		asset = LoadFile(path, type) ?? Placeholder(path, type);
		if (asset != null) mCache[key] = asset;
		return asset;
	}

	static Dictionary<string, Object> mCache = new Dictionary<string, Object>();

	/// <summary>
	/// Forget the assets loaded so far.
	/// </summary>

	static internal void Forget () { mCache.Clear(); }

	/// <summary>
	/// The asset at the path as the given type.
	/// </summary>

	static public T Load<T> (string path) where T : Object { return Load(path, typeof(T)) as T; }

	/// <summary>
	/// Every asset in the folder (prefabs registered under it, then its files).
	/// </summary>

	static public Object[] LoadAll (string path) { return LoadAll(path, typeof(Object)); }

	/// <summary>
	/// Every asset of the type in the folder.
	/// </summary>

	static public Object[] LoadAll (string path, Type type)
	{
		List<Object> list = new List<Object>();
		string prefix = string.IsNullOrEmpty(path) ? "" : path.Replace('\\', '/').TrimEnd('/') + "/";
		List<string> keys = new List<string>(Engine.prefabPaths);
		keys.Sort(StringComparer.Ordinal);

		foreach (string key in keys)
		{
			if (!key.StartsWith(prefix, StringComparison.Ordinal)) continue;
			Object o = Load(key, type);
			if (o != null && type.IsInstanceOfType(o)) list.Add(o);
		}

		string dir = Path.Combine(folder, prefix);

		if (Directory.Exists(dir))
		{
			string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
			Array.Sort(files, StringComparer.Ordinal);

			foreach (string f in files)
			{
				string rel = f.Substring(folder.Length).Replace('\\', '/').TrimStart('/');
				string noExt = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
				Object o = LoadFile(noExt, type);
				if (o != null && type.IsInstanceOfType(o)) list.Add(o);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Every asset of the type in the folder.
	/// </summary>

	static public T[] LoadAll<T> (string path) where T : Object
	{
		Object[] all = LoadAll(path, typeof(T));
		T[] result = new T[all.Length];
		for (int i = 0; i < all.Length; ++i) result[i] = (T)all[i];
		return result;
	}

	/// <summary>
	/// Nothing to unload: returns a finished operation.
	/// </summary>

	static public AsyncOperation UnloadUnusedAssets ()
	{
		AsyncOperation op = new AsyncOperation();
		op.mDone = true;
		return op;
	}

	/// <summary>
	/// Nothing to unload.
	/// </summary>

	static public void UnloadAsset (Object assetToUnload) { }

	/// <summary>
	/// A file under the resource folder as a text asset or a texture, or null.
	/// </summary>

	static Object LoadFile (string path, Type type)
	{
		string basePath = Path.Combine(folder, path);
		string name = Path.GetFileName(path);

		if (type.IsAssignableFrom(typeof(TextAsset)))
		{
			foreach (string ext in mTextExt)
			{
				string f = basePath + ext;
				if (File.Exists(f)) return new TextAsset(name, File.ReadAllBytes(f));
			}
		}

		if (type.IsAssignableFrom(typeof(Texture2D)))
		{
			foreach (string ext in mImageExt)
			{
				string f = basePath + ext;

				if (File.Exists(f))
				{
					Texture2D tex = new Texture2D(2, 2);
					tex.LoadImage(File.ReadAllBytes(f));
					tex.name = name;
					return tex;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// A blank object of the asked art type (not for prefabs, components or text), or null.
	/// </summary>

	static Object Placeholder (string path, Type type)
	{
		if (type == typeof(Object) || type.IsAbstract || type == typeof(GameObject) || type == typeof(TextAsset) ||
			typeof(Component).IsAssignableFrom(type) || !typeof(Object).IsAssignableFrom(type)) return null;

		Object o = null;

		try
		{
			ConstructorInfo best = null;
			foreach (ConstructorInfo ci in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (best == null || ci.GetParameters().Length < best.GetParameters().Length) best = ci;
			if (best == null) return null;

			ParameterInfo[] pars = best.GetParameters();
			object[] args = new object[pars.Length];

			for (int i = 0; i < pars.Length; ++i)
			{
				Type pt = pars[i].ParameterType;
				if (pt == typeof(int)) args[i] = 2;
				else if (pt == typeof(string)) args[i] = "";
				else if (pt.IsValueType) args[i] = Activator.CreateInstance(pt);
				else args[i] = null;
			}
			o = (Object)best.Invoke(args);
		}
		catch (Exception) { return null; }

		o.name = Path.GetFileName(path);
		return o;
	}
}
}
