// Stand-in for NGUI's UIDragDropItem (NGUI can't be had here): written from the game's calls.
//
// Dragging in an input script: `drag FROM -> TO` (a verb UICamera adds to the engine) presses FROM, starts the drag
// (OnDragStart), moves it onto TO's world position (OnDrag), drops it there (OnDrop(FROM) to TO, OnDragEnd to FROM) and
// releases it. This item then ends in the container under TO (UIDragDropContainer), else back in its own parent,
// whose grid is repositioned.
using UnityEngine;

/// <summary>
/// A UI item that can be dragged and dropped.
/// </summary>

public class UIDragDropItem : MonoBehaviour
{
	public enum Restriction
	{
		None,
		Horizontal,
		Vertical,
		PressAndHold,
	}

	/// <summary>
	/// The item being dragged (null if none).
	/// </summary>

	static public UIDragDropItem dragged;

	public Restriction restriction = Restriction.None;

	/// <summary>
	/// Whether a copy is dragged, leaving the item in place.
	/// </summary>

	public bool cloneOnDrag = false;

	protected Transform mTrans;
	protected Transform mParent;
	protected Collider mCollider;
	protected UIGrid mGrid;
	protected bool mDragging = false;

	protected virtual void Awake ()
	{
		UICamera.Install();
		mTrans = transform;
	}

	protected virtual void OnEnable () { }
	protected virtual void OnDisable () { if (mDragging) StopDragging(null); }

	protected virtual void Start ()
	{
		mTrans = transform;
		mParent = mTrans.parent;
		mCollider = GetComponent<Collider>();
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
	}

	protected virtual void Update () { }

	void OnDragStart ()
	{
		if (!enabled || mDragging) return;
		if (mTrans == null) mTrans = transform;
		mParent = mTrans.parent;
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mDragging = true;
		dragged = this;

		// Lift the item out of its parent while it is dragged (into the panel above it)
		UIPanel panel = (mParent != null) ? NGUITools.FindInParents<UIPanel>(mParent.parent) : null;
		if (panel != null) mTrans.parent = panel.transform;
		OnDragDropStart();
	}

	void OnDrag (Vector2 delta)
	{
		if (mDragging) OnDragDropMove(delta);
	}

	void OnDragEnd ()
	{
		if (mDragging) StopDragging(UICamera.hoveredObject);
	}

	/// <summary>
	/// End the drag, releasing the item on the surface.
	/// </summary>

	public void StopDragging (GameObject surface)
	{
		mDragging = false;
		if (dragged == this) dragged = null;
		OnDragDropRelease(surface);
	}

	/// <summary>
	/// The drag has started.
	/// </summary>

	protected virtual void OnDragDropStart () { }

	/// <summary>
	/// The item is moved by the delta.
	/// </summary>

	protected virtual void OnDragDropMove (Vector2 delta) { }

	/// <summary>
	/// The item is dropped on the surface: it goes into the container there, else back into its parent.
	/// </summary>

	protected virtual void OnDragDropRelease (GameObject surface)
	{
		UIDragDropContainer container = (surface != null) ? NGUITools.FindInParents<UIDragDropContainer>(surface) : null;

		if (container != null)
			mTrans.parent = (container.reparentTarget != null) ? container.reparentTarget : container.transform;
		else mTrans.parent = mParent;

		UIGrid grid = NGUITools.FindInParents<UIGrid>(mTrans.parent);
		if (grid != null) grid.repositionNow = true;
		OnDragDropEnd();
	}

	/// <summary>
	/// The drag is over.
	/// </summary>

	protected virtual void OnDragDropEnd () { }
}
