// Stand-in for NGUI's UICamera (NGUI can't be had here): written from the game's calls.
//
// How input reaches objects (the engine stand-in's devices, see DESIGN.md "Devices"):
// UICamera.Install() hooks Engine.onFrame (once a frame, before Update) and adds NGUI's describer to Engine.describers.
// Every NGUI component calls it when it wakes, so it is in place whenever a scene holds UI; a host may call it itself.
// Each frame the pointer device (UnityEngine.Pointer) is read and delivered as NGUI delivers a mouse:
//   hover PATH     -> OnHover(false) and OnTooltip(false) to the previous hovered object, OnHover(true) and
//                     OnTooltip(true) to PATH.
//   click PATH     -> PATH becomes hovered; OnPress(true); PATH becomes UICamera.selectedObject (OnSelect false/true);
//                     OnPress(false); OnClick. currentTouchID is -1. The static hooks (onPress, onSelect, onClick) run too.
//   rclick PATH    -> the same with currentTouchID -2 (the right button).
//   click-link N PATH -> a click, on the label's Nth link: its GetUrlAtPosition gives that link (UILabel.cs).
//   click-at X Z   -> lastWorldPosition = (X, height, Z); a ray straight down there (Physics.RaycastAll) sets lastHit to the
//                     nearest solid collider that isn't UI (else the nearest trigger, or the terrain), whose object gets
//                     the same press/click sequence; with no hit, UICamera.fallThrough does (else the hooks only, with null).
// An object whose collider is disabled, or whose UIButton is not enabled, gets nothing (as an unhittable object in NGUI).
// Each message is also sent to UICamera.genericEventHandler. isOverUI is true when the object under the pointer is UI
// (it or a parent holds a UIRect or a UIRoot).
// `scroll DELTA` -> OnScroll(DELTA) to the hovered object (and the onScroll hook).
// Keys: for each KeyCode but the mouse buttons pressed this frame (Input.GetKeyDown), OnKey(key) goes to the selected
// object and the onKey hook.
// Typed text (Input.inputString) is read by the selected UIInput itself (see UIInput.cs). Popup lists: see UIPopupList.cs.
// Sliders: arrow keys on the selected slider (UISlider.cs). Drag and drop: `drag FROM -> TO` (UIDragDropItem.cs).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Delivers the mouse and keyboard to objects as UI events, and keeps the state of the pointer (hovered, selected...).
/// </summary>

public class UICamera : MonoBehaviour
{
	/// <summary>
	/// Which kind of device the player last used.
	/// </summary>

	public enum ControlScheme
	{
		Mouse,
		Touch,
		Controller,
	}

	/// <summary>
	/// A pointer (mouse button or touch) and what it is over.
	/// </summary>

	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public GameObject current;
		public GameObject pressed;
		public float pressTime;
		public float clickTime;
	}

	public delegate void OnSchemeChange ();
	public delegate void VoidDelegate (GameObject go);
	public delegate void BoolDelegate (GameObject go, bool state);
	public delegate void FloatDelegate (GameObject go, float delta);
	public delegate void ObjectDelegate (GameObject go, GameObject obj);
	public delegate void KeyCodeDelegate (GameObject go, KeyCode key);

	// Hooks that see every event, whatever object it goes to
	static public OnSchemeChange onSchemeChange;
	static public VoidDelegate onClick;
	static public BoolDelegate onHover;
	static public BoolDelegate onPress;
	static public BoolDelegate onSelect;
	static public BoolDelegate onTooltip;
	static public KeyCodeDelegate onKey;
	static public FloatDelegate onScroll;

	/// <summary>
	/// Object that gets the events that hit nothing.
	/// </summary>

	static public GameObject fallThrough;

	/// <summary>
	/// Object that gets a copy of every event.
	/// </summary>

	static public GameObject genericEventHandler;

	/// <summary>
	/// World position of the last pointer event.
	/// </summary>

	static public Vector3 lastWorldPosition = Vector3.zero;

	/// <summary>
	/// What the last world click hit.
	/// </summary>

	static public RaycastHit lastHit;

	/// <summary>
	/// The pointer of the event being delivered: -1 is the left mouse button, -2 the right one.
	/// </summary>

	static public int currentTouchID = -1;

	/// <summary>
	/// The pointer of the event being delivered.
	/// </summary>

	static public MouseOrTouch currentTouch = null;

	/// <summary>
	/// Whether controller navigation is turned off.
	/// </summary>

	static public bool disableController = false;

	/// <summary>
	/// The object that controller navigation is on.
	/// </summary>

	static public GameObject controllerNavigationObject;

	/// <summary>
	/// The UI camera that delivers the events (the first one awake).
	/// </summary>

	static public UICamera current;

	static ControlScheme mScheme = ControlScheme.Mouse;
	static GameObject mHover;
	static GameObject mSelected;
	static GameObject mTooltip;
	static GameObject mPointerObject;
	static Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();
	static KeyCode[] mKeys;

	static UICamera () { Install(); }

	/// <summary>
	/// Hook the device delivery into the engine's frame and NGUI's text into `show` (safe to call any number of times).
	/// </summary>

	static public void Install ()
	{
		Engine.onFrame -= DeliverDevices;
		Engine.onFrame += DeliverDevices;
		System.Func<GameObject, string> d = Describe;
		if (Engine.describers != null && !Engine.describers.Contains(d)) Engine.describers.Add(d);
		if (Engine.commands != null) Engine.commands["drag"] = Drag;
	}

	/// <summary>
	/// The `drag FROM -> TO` verb of an input script: press FROM, drag it onto TO's position, drop it on TO, release.
	/// </summary>

	static void Drag (string args)
	{
		int sep = (args != null) ? args.IndexOf("->") : -1;

		if (sep == -1)
		{
			Engine.output.WriteLine("drag: expected 'drag FROM -> TO'");
			return;
		}

		string fromPath = args.Substring(0, sep).Trim();
		string toPath = args.Substring(sep + 2).Trim();
		GameObject from = Engine.Find(fromPath);
		GameObject to = Engine.Find(toPath);

		if (from == null || to == null)
		{
			Engine.output.WriteLine("drag: no object " + (from == null ? fromPath : toPath));
			return;
		}

		if (!IsReachable(from)) return;
		currentScheme = ControlScheme.Mouse;
		UIPopupList.OnPointerClick(from);
		currentTouchID = -1;
		currentTouch = GetTouch(-1, true);
		currentTouch.current = from;
		currentTouch.pressed = from;
		mPointerObject = from;
		hoveredObject = from;
		if (onPress != null) onPress(from, true);
		Notify(from, "OnPress", true);
		selectedObject = from;
		Notify(from, "OnDragStart", null);
		Vector3 before = from.transform.position;
		if (from.GetComponent<UIDragDropItem>() != null) from.transform.position = to.transform.position;
		Vector3 d = to.transform.position - before;
		Notify(from, "OnDrag", new Vector2(d.x, d.y));
		lastWorldPosition = to.transform.position;
		mPointerObject = to;
		currentTouch.current = to;
		hoveredObject = to;
		Notify(to, "OnDragOver", null);
		Notify(to, "OnDrop", from);
		Notify(from, "OnDragEnd", null);
		if (onPress != null) onPress(from, false);
		Notify(from, "OnPress", false);
		currentTouch.pressed = null;
	}

	/// <summary>
	/// The control scheme last used; changing it raises onSchemeChange.
	/// </summary>

	static public ControlScheme currentScheme
	{
		get { return mScheme; }
		set
		{
			if (mScheme != value)
			{
				mScheme = value;
				if (onSchemeChange != null) onSchemeChange();
			}
		}
	}

	/// <summary>
	/// The object the pointer is over. Setting it sends OnHover to the old and the new object.
	/// </summary>

	static public GameObject hoveredObject
	{
		get { return mHover; }
		set
		{
			if (mHover == value) return;
			GameObject old = mHover;
			mHover = value;

			if (old != null)
			{
				if (onHover != null) onHover(old, false);
				Notify(old, "OnHover", false);
			}

			if (value != null)
			{
				if (onHover != null) onHover(value, true);
				Notify(value, "OnHover", true);
			}
		}
	}

	/// <summary>
	/// The object that has the focus (the last one clicked). Setting it sends OnSelect to the old and the new object.
	/// </summary>

	static public GameObject selectedObject
	{
		get { return (mSelected != null) ? mSelected : null; }
		set
		{
			if (mSelected == value) return;
			GameObject old = mSelected;
			mSelected = value;

			if (old != null)
			{
				if (onSelect != null) onSelect(old, false);
				Notify(old, "OnSelect", false);
			}

			if (value != null && mSelected == value)
			{
				if (onSelect != null) onSelect(value, true);
				Notify(value, "OnSelect", true);
			}
		}
	}

	/// <summary>
	/// Whether the pointer is over a UI element rather than the world.
	/// </summary>

	static public bool isOverUI { get { return IsUI(mPointerObject); } }

	/// <summary>
	/// Whether a text input has the focus (keys then go to it rather than to the game).
	/// </summary>

	static public bool inputHasFocus
	{
		get
		{
			GameObject go = selectedObject;
			if (go == null || !go.activeInHierarchy) return false;
			UIInput input = go.GetComponent<UIInput>();
			return input != null && input.enabled;
		}
	}

	/// <summary>
	/// The camera that draws the UI, else the main camera.
	/// </summary>

	static public Camera mainCamera
	{
		get
		{
			if (current != null)
			{
				Camera cam = current.GetComponent<Camera>();
				if (cam != null) return cam;
			}
			return Camera.main;
		}
	}

	static public bool GetKey (KeyCode key) { return Input.GetKey(key); }
	static public bool GetKeyDown (KeyCode key) { return Input.GetKeyDown(key); }
	static public bool GetKeyUp (KeyCode key) { return Input.GetKeyUp(key); }

	/// <summary>
	/// The pointer of the specified ID (-1 left mouse button, -2 right, -3 middle).
	/// </summary>

	static public MouseOrTouch GetTouch (int id, bool createIfMissing = false)
	{
		MouseOrTouch t;
		if (mTouches.TryGetValue(id, out t)) return t;
		if (!createIfMissing) return null;
		t = new MouseOrTouch();
		mTouches[id] = t;
		return t;
	}

	/// <summary>
	/// Show the tooltip of the specified object (OnTooltip(true)), hiding the previous one. Null hides it.
	/// </summary>

	static public bool ShowTooltip (GameObject go)
	{
		if (mTooltip != null && mTooltip != go)
		{
			if (onTooltip != null) onTooltip(mTooltip, false);
			Notify(mTooltip, "OnTooltip", false);
		}
		mTooltip = go;
		if (go == null) return false;
		if (onTooltip != null) onTooltip(go, true);
		Notify(go, "OnTooltip", true);
		return true;
	}

	/// <summary>
	/// Send the message to the object (if it is active) and to the generic event handler.
	/// </summary>

	static public void Notify (GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy) Send(go, funcName, obj);
		if (genericEventHandler != null && genericEventHandler != go) Send(genericEventHandler, funcName, obj);
	}

	static void Send (GameObject go, string funcName, object obj)
	{
		if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Whether the object belongs to the UI (it or a parent holds a widget, a panel or the UI root).
	/// </summary>

	static public bool IsUI (GameObject go)
	{
		if (go == null || go == fallThrough) return false;
		return NGUITools.FindInParents<UIRect>(go) != null || NGUITools.FindInParents<UIRoot>(go) != null;
	}

	/// <summary>
	/// Whether pointer events can reach the object (an object with a disabled collider or button is not hit).
	/// </summary>

	static bool IsReachable (GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		Collider col = go.GetComponent<Collider>();
		if (col != null && !col.enabled) return false;
		UIButton btn = go.GetComponent<UIButton>();
		if (btn != null && !btn.isEnabled) return false;
		return true;
	}

	/// <summary>
	/// Read the devices of this frame and deliver them.
	/// </summary>

	static void DeliverDevices ()
	{
		PruneHooks();
		Pointer.Kind kind = Pointer.kind;

		if (kind == Pointer.Kind.Hover)
		{
			GameObject go = Pointer.target;
			mPointerObject = go;
			if (go != null) lastWorldPosition = go.transform.position;
			hoveredObject = go;
			ShowTooltip(go);
		}
		else if (kind == Pointer.Kind.Click || kind == Pointer.Kind.RightClick)
		{
			GameObject go = Pointer.target;
			mPointerObject = go;
			if (go != null) lastWorldPosition = go.transform.position;
			currentScheme = ControlScheme.Mouse;

			if (!UIPopupList.OnPointerClick(go) && IsReachable(go))
			{
				hoveredObject = go;
				Click(go, kind == Pointer.Kind.Click ? -1 : -2);
			}
		}
		else if (kind == Pointer.Kind.ClickAt)
		{
			Vector3 pt = Pointer.worldPoint;
			lastWorldPosition = pt;
			GameObject go = null;
			RaycastHit[] hits = Physics.RaycastAll(new Ray(new Vector3(pt.x, pt.y + 1000f, pt.z), Vector3.down), 2000f);
			lastHit = new RaycastHit();

			// The nearest solid collider from above, else the nearest trigger (UI objects are not in the world)
			int best = -1;
			bool bestSolid = false;

			for (int i = 0; i < hits.Length; ++i)
			{
				Collider col = hits[i].collider;
				if (col != null && IsUI(col.gameObject)) continue;
				bool solid = (col == null || !col.isTrigger);
				if (best != -1 && (bestSolid && !solid)) continue;
				if (best != -1 && bestSolid == solid && hits[i].distance >= hits[best].distance) continue;
				best = i;
				bestSolid = solid;
			}

			if (best != -1)
			{
				lastHit = hits[best];
				if (lastHit.collider != null) go = lastHit.collider.gameObject;
			}

			if (go == null) go = fallThrough;
			mPointerObject = go;
			currentScheme = ControlScheme.Mouse;
			UIPopupList.OnPointerClick(go);
			hoveredObject = go;
			Click(go, -1);
		}
		DeliverKeys();

		float scroll = Input.GetAxis("Mouse ScrollWheel");

		if (scroll != 0f)
		{
			GameObject go = hoveredObject;
			if (onScroll != null) onScroll(go, scroll);
			Notify(go, "OnScroll", scroll);
		}
	}

	/// <summary>
	/// Drop the hook delegates whose target object has been destroyed (objects forgotten by Engine.Reset included).
	/// </summary>

	static void PruneHooks ()
	{
		onSchemeChange = Prune(onSchemeChange);
		onClick = Prune(onClick);
		onHover = Prune(onHover);
		onPress = Prune(onPress);
		onSelect = Prune(onSelect);
		onTooltip = Prune(onTooltip);
		onKey = Prune(onKey);
		onScroll = Prune(onScroll);
	}

	static T Prune<T> (T hook) where T : class
	{
		System.Delegate del = hook as System.Delegate;
		if (del == null) return hook;
		System.Delegate result = del;

		foreach (System.Delegate d in del.GetInvocationList())
		{
			Object target = d.Target as Object;
			if (!ReferenceEquals(target, null) && target == null) result = System.Delegate.Remove(result, d);
		}
		return (result == del) ? hook : result as T;
	}

	/// <summary>
	/// Press, select, release and click: the sequence of one mouse click.
	/// </summary>

	static void Click (GameObject go, int touchID)
	{
		currentTouchID = touchID;
		currentTouch = GetTouch(touchID, true);
		currentTouch.current = go;
		currentTouch.pressed = go;
		currentTouch.pressTime = Time.time;

		if (onPress != null) onPress(go, true);
		Notify(go, "OnPress", true);
		selectedObject = go;
		if (onPress != null) onPress(go, false);
		Notify(go, "OnPress", false);
		currentTouch.clickTime = Time.time;
		if (onClick != null) onClick(go);
		Notify(go, "OnClick", null);

		currentTouch.pressed = null;
		currentTouchID = -1;
	}

	/// <summary>
	/// OnKey to the selected object for each key pressed this frame.
	/// </summary>

	static void DeliverKeys ()
	{
		if (mKeys == null)
		{
			List<KeyCode> keys = new List<KeyCode>();

			foreach (KeyCode k in System.Enum.GetValues(typeof(KeyCode)))
				if (k != KeyCode.None && (k < KeyCode.Mouse0 || k > KeyCode.Mouse6) && !keys.Contains(k)) keys.Add(k);
			mKeys = keys.ToArray();
		}

		for (int i = 0; i < mKeys.Length; ++i)
		{
			KeyCode key = mKeys[i];
			if (!Input.GetKeyDown(key)) continue;
			GameObject go = selectedObject;
			if (go != null && !go.activeInHierarchy) go = null;
			if (onKey != null) onKey(go, key);
			Notify(go, "OnKey", key);
		}
	}

	/// <summary>
	/// What `show` prints for an object's widgets: a label's text in quotes (without its markup; nothing if empty), an
	/// input's value, a toggle's, a slider's or progress bar's and a popup list's value, a disabled button.
	/// </summary>

	static string Describe (GameObject go)
	{
		if (go == null) return null;
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		UILabel lbl = go.GetComponent<UILabel>();
		if (lbl != null && lbl.enabled && lbl.alpha > 0.001f && !string.IsNullOrEmpty(lbl.text))
			Append(sb, "\"" + NGUIText.StripSymbols(lbl.text) + "\"");
		UISprite sprite = go.GetComponent<UISprite>();
		if (sprite != null && sprite.enabled && !string.IsNullOrEmpty(sprite.spriteName)) Append(sb, "sprite: " + sprite.spriteName);
		UIInput input = go.GetComponent<UIInput>();
		if (input != null) Append(sb, "input: " + input.value + (input.isSelected ? " (selected)" : ""));
		UIToggle tog = go.GetComponent<UIToggle>();
		if (tog != null) Append(sb, "toggle: " + (tog.value ? "on" : "off"));
		UIProgressBar bar = go.GetComponent<UIProgressBar>();
		if (bar != null) Append(sb, ((bar is UISlider) ? "slider: " : "progress: ") +
			bar.value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
		UIPopupList pop = go.GetComponent<UIPopupList>();
		if (pop != null) Append(sb, "popup: " + pop.value + (pop.isOpen ? " (open)" : ""));
		UIButton btn = go.GetComponent<UIButton>();
		if (btn != null && !btn.isEnabled) Append(sb, "button: disabled");
		return (sb.Length == 0) ? null : sb.ToString();
	}

	static void Append (System.Text.StringBuilder sb, string s)
	{
		if (sb.Length != 0) sb.Append("; ");
		sb.Append(s);
	}

	/// <summary>
	/// The camera this UI camera sits on.
	/// </summary>

	public Camera cachedCamera { get { return GetComponent<Camera>(); } }

	protected virtual void Awake ()
	{
		Install();
		if (current == null) current = this;
	}

	protected virtual void OnEnable () { Install(); }

	protected virtual void OnDestroy () { if (current == this) current = null; }
}
