// Stand-in for TNet's RFC and RCC attributes and its Target (TNet can't be had here): a small working replacement written from the game's calls.
using System;

namespace TNet
{
	/// <summary>
	/// Who a remote function call goes to. The 'Saved' kinds are also kept by the channel and replayed to whoever joins it.
	/// </summary>

	public enum Target
	{
		All,
		AllSaved,
		Others,
		OthersSaved,
		Host,
		Broadcast,
	}

	/// <summary>
	/// Marks a method that can be called through TNObject.Send, by its name or by its optional numeric id.
	/// </summary>

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public sealed class RFC : Attribute
	{
		/// <summary>
		/// Numeric id (0 = none: the method is called by name only).
		/// </summary>

		public int id = 0;

		public RFC () { }
		public RFC (int rid) { id = rid; }
	}

	/// <summary>
	/// Marks a static method that creates an object for TNManager.CreateEx(id, ...): it gets the prefab, then the arguments, and returns the new GameObject.
	/// </summary>

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public sealed class RCC : Attribute
	{
		public int id = 0;

		public RCC (int rid) { id = rid; }
	}
}
