// Stand-in for UnityEngine's Behaviour (the engine can't be had here): written from the game's calls.

namespace UnityEngine
{
/// <summary>
/// A component that can be enabled and disabled.
/// </summary>

public class Behaviour : Component
{
	internal bool mEnabled = true;

	/// <summary>
	/// Enabled behaviours get updates; a MonoBehaviour gets OnEnable / OnDisable as this changes on an active object.
	/// </summary>

	public bool enabled
	{
		get { return mEnabled; }
		set
		{
			if (mEnabled == value) return;
			mEnabled = value;
			MonoBehaviour mb = this as MonoBehaviour;
			if (!ReferenceEquals(mb, null) && !mb.mDestroyed && !ReferenceEquals(mGameObject, null) && mGameObject.messagesOn)
				mb.SetEnabledState(value && mGameObject.activeInHierarchy);
		}
	}

	/// <summary>
	/// Enabled, and its game object active in the hierarchy.
	/// </summary>

	public bool isActiveAndEnabled { get { return mEnabled && !mDestroyed && !ReferenceEquals(mGameObject, null) && mGameObject.activeInHierarchy; } }
}
}
