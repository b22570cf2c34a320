/*
 * Spawns _childAmount FlockChild objects under this transform and steers them with a shared
 * targetPos and _schoolSpeed. Start waits until the zone is ready and a main camera exists before
 * spawning, then runs UpdateVisibility every 0.2 seconds. Update forwards FrameUpdate to the
 * children only while mIsVisible is set. RandomWander and RandomPosition form a timer loop, and
 * Wander picks a new target and tells every child to wander after a random delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Flock : MonoBehaviour 
{
    public enum Type
    {
        Fish,
        Bird
    }

    public Type type;

    public  GameObject             _childPrefab;
    public  int                    _childAmount        = 250;
    public  bool                   _childTriggerPos    = false;
    public  float                  _spawnSphere        = 3;
    public  float                 _spawnSphereHeight   = 1.5f;

    public  float                  _childSpeedMultipler = 2.0f;
    public  float                  _schoolSpeed;

    public  float                 _minSpeed            = 6f;
    public  float                 _maxSpeed            = 10f;
    public  float                 _minScale            = 0.7f;
    public  float                 _maxScale            = 1.0f;
    public  float                 _minDamping          = 1.0f;
    public  float                 _maxDamping          = 2.0f;
    
    public  float                  _waypointDistance   = 1.0f;
    public  float                  _minAnimationSpeed  = 2.0f;
    public  float                  _maxAnimationSpeed  = 4.0f;
    public  float                  _randomPositionTimerMax = 10.0f;
    public  float                  _randomPositionTimerMin = 4.0f;
    public  bool                   _forceChildWaypoints = false;
    public  bool                   _autoRandomPosition = false;
    public  float                  _acceleration       = 0.025f;
    public  float                  _brake              = 0.010f;
    
    [System.NonSerialized] public  Vector3                targetPos;

    public int _positionSphere = 25;
    public int _positionSphereHeight = 5;
    public float _forcedRandomDelay = 1.5f;

	[UnityEngine.RangeAttribute(0f, 1f)]
	public float graphicsLevel = 0.5f;

    [System.NonSerialized] Transform mTrans;
    [System.NonSerialized] List<FlockChild> mChildren = new List<FlockChild>();
	[System.NonSerialized] Transform mCamTrans;
	[System.NonSerialized] Plane mPlane;
	[System.NonSerialized] bool mIsVisible = true;
	[System.NonSerialized] bool mUltra = false;
	/// <summary>
	/// This is static, so the "Bird" layer lookup happens once for all flocks.
	/// </summary>
	static int mBirdLayer = -1;

	/// <summary>
	/// The point is random within _positionSphere horizontally and ±_positionSphereHeight
	/// vertically around the flock. Fish snap x and z to the closest valid pathfinding node. For
	/// birds, ground height is clamped to at least 0, raised by 4 and capped at 8, so ground at 6
	/// gives 8 and ground at -2 gives 4.
	/// </summary>
	Vector3 randomPosition
	{
		get
		{
			Vector2 circle = Random.insideUnitCircle * _positionSphere; 
			Vector3 myPosition = mTrans.position;
			myPosition.x += circle.x;
			myPosition.z += circle.y;
			myPosition.y += Random.Range(-_positionSphereHeight, _positionSphereHeight);

			if (type == Type.Fish)
			{
				if (Pathfinding.instance != null)
				{
					PFNode n = Pathfinding.instance.FindClosestValidNode(myPosition, float.MinValue, -1f, true, false, true);

					if (n != null)
					{
						myPosition.x = n.pos.x;
						myPosition.z = n.pos.z;
					}
				}
			}
			else if (type == Type.Bird)
			{
				myPosition.y = GameTools.SampleHeight(myPosition);
				if (myPosition.y < 0) myPosition.y = 0f;
				myPosition.y += 4f;
				if (myPosition.y > 8f) myPosition.y = 8f;
			}
			return myPosition;
		}
	}

	IEnumerator Start ()
	{
 		while(!GameZone.isReady) yield return null;

		mTrans = transform;
		mPlane = new Plane(Vector3.up, 0f);
		if (mBirdLayer == -1) mBirdLayer = LayerMask.NameToLayer("Bird");

		while(Camera.main == null) yield return null;
		mCamTrans = Camera.main.transform;

		targetPos = randomPosition;

		_schoolSpeed = Random.Range(1f, _childSpeedMultipler);

		for (int i = 0; i < _childAmount; i++)
		{
			// The prefab must carry a FlockChild component, because child is dereferenced right
			// away.
			GameObject go = Instantiate(_childPrefab) as GameObject;
			go.transform.parent = mTrans;
			FlockChild child = go.GetComponent<FlockChild>();
			child.flock = this;
			mChildren.Add(child);
		}
		
		// Passing false only schedules the first RandomPosition and does not move the flock now.
		RandomWander(false);
		// Calling it once here sets the correct visibility before the first repeating tick at 0.2
		// seconds.
		UpdateVisibility();
		InvokeRepeating("UpdateVisibility", 0.2f, 0.2f);
	}
	
	/// <summary>
	/// Update visibility on a timer.
	/// </summary>

	void UpdateVisibility ()
	{
		float lvl = GraphicsQuality.level;

		// When graphics quality drops below graphicsLevel, the children are deactivated, and the
		// mIsVisible check keeps this from repeating on every tick.
		if (lvl < graphicsLevel)
		{
			if (mIsVisible)
			{
				mIsVisible = false;
				for (int i = 0, imax = mChildren.Count; i < imax; ++i)
					mChildren[i].Deactivate();
			}
			return;
		}

		if (type == Type.Bird)
		{
			// Birds only show up on ultra resolution, because on low resolution they are a shadow.
			if (lvl > 0.8f)
			{
				if (!mUltra)
				{
					mUltra = true;
					for (int i = 0, imax = mChildren.Count; i < imax; ++i)
						mChildren[i].renderer.gameObject.layer = 0;
				}
			}
			else if (mUltra)
			{
				mUltra = false;
				for (int i = 0, imax = mChildren.Count; i < imax; ++i)
					mChildren[i].renderer.gameObject.layer = mBirdLayer;
			}
		}

		Ray ray = new Ray(mCamTrans.position, mCamTrans.forward);
		float hit;

		// The camera's forward ray meets the y = 0 plane, and a squared distance over 1600 means
		// the flock is more than 40 units from that point. If the ray misses the plane, this test
		// is skipped and the flock stays visible.
		if (mPlane.Raycast(ray, out hit))
		{
			Vector3 closest = ray.GetPoint(hit);
			float dist = Vector3.SqrMagnitude(mTrans.position - closest);
			
			if (dist > 1600f)
			{
				if (mIsVisible)
				{
					mIsVisible = false;
					for (int i = 0, imax = mChildren.Count; i < imax; ++i)
						mChildren[i].Deactivate();
				}
				return;
			}
		}

		if (!mIsVisible)
		{
			mIsVisible = true;
			for (int i = 0, imax = mChildren.Count; i < imax; ++i)
				mChildren[i].Activate();
		}
	}

	void Update () { if (mIsVisible) for (int i = 0, imax = mChildren.Count; i < imax; ++i) mChildren[i].FrameUpdate(); }
	
	public void RandomWander(bool force)
	{
		// Cancelling both pending calls keeps at most one RandomPosition timer and one flock
		// Wander call queued.
		CancelInvoke("Wander");
		CancelInvoke("RandomPosition");
		float delay = Random.Range(_randomPositionTimerMin, _randomPositionTimerMax);
		Invoke("RandomPosition", delay);

		if (mIsVisible && force) Wander();
	}

	void Wander()
	{
		_schoolSpeed = Random.Range(1f, _childSpeedMultipler);
		targetPos = randomPosition;

		for (int i = 0, imax = mChildren.Count; i < imax; ++i)
		{
			FlockChild c = mChildren[i];
			// Each child starts wandering after its own delay of up to _forcedRandomDelay seconds,
			// so they do not turn in unison.
			c.Invoke("Wander", Random.value * _forcedRandomDelay);
		}
	}

	void RandomPosition()
	{
		// When _autoRandomPosition is off, the timer chain ends here.
		if (_autoRandomPosition)
		{
			// Disable this a little to save some extra clock cycles
			if (mIsVisible) Wander();
			RandomWander(false);
		}
	}
}
