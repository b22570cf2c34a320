// Stand-in for UnityEngine's script attributes (the engine can't be had here): written from the game's calls.
// Only RequireComponent does anything here (AddComponent adds the required components first); the rest are markers.

using System;

namespace UnityEngine
{
/// <summary>
/// Components that AddComponent adds first.
/// </summary>

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
	internal Type mType0;
	internal Type mType1;
	internal Type mType2;

	public RequireComponent (Type requiredComponent) { mType0 = requiredComponent; }
	public RequireComponent (Type requiredComponent, Type requiredComponent2) { mType0 = requiredComponent; mType1 = requiredComponent2; }
	public RequireComponent (Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
	{
		mType0 = requiredComponent; mType1 = requiredComponent2; mType2 = requiredComponent3;
	}
}

/// <summary>
/// Marks a method for the editor's context menu (inert).
/// </summary>

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public sealed class ContextMenu : Attribute
{
	public string menuItem;
	public ContextMenu (string itemName) { menuItem = itemName; }
}

/// <summary>
/// Editor menu path of a component (inert).
/// </summary>

[AttributeUsage(AttributeTargets.Class)]
public sealed class AddComponentMenu : Attribute
{
	public string componentMenu;
	public AddComponentMenu (string menuName) { componentMenu = menuName; }
	public AddComponentMenu (string menuName, int order) { componentMenu = menuName; }
}

/// <summary>
/// Base of the inspector's field attributes.
/// </summary>

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public abstract class PropertyAttribute : Attribute { }

/// <summary>
/// Inspector range of a number (inert).
/// </summary>

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public sealed class RangeAttribute : PropertyAttribute
{
	public readonly float min;
	public readonly float max;
	public RangeAttribute (float min, float max) { this.min = min; this.max = max; }
}

/// <summary>
/// Multi-line text field in the inspector (inert).
/// </summary>

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public sealed class MultilineAttribute : PropertyAttribute
{
	public MultilineAttribute () { }
	public MultilineAttribute (int lines) { }
}

/// <summary>
/// Inspector tooltip (inert).
/// </summary>

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public sealed class TooltipAttribute : PropertyAttribute
{
	public readonly string tooltip;
	public TooltipAttribute (string tooltip) { this.tooltip = tooltip; }
}

/// <summary>
/// Hides a field from the inspector (inert).
/// </summary>

[AttributeUsage(AttributeTargets.Field)]
public sealed class HideInInspector : Attribute { }

/// <summary>
/// A private field kept by the engine's serialization.
/// </summary>

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

/// <summary>
/// The script also runs in the editor (inert).
/// </summary>

[AttributeUsage(AttributeTargets.Class)]
public sealed class ExecuteInEditMode : Attribute { }
}
