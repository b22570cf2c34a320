using UnityEngine;
using TNet;

/// <summary>
/// A networked unit driven by a rigidbody: engine and steering input (from its player or from its AI), brakes,
/// speeds, synchronization of its movement, wheels, dust emitters, engine sound, and its explosion.
/// </summary>

public abstract class Vehicle : GameUnit
{
	// Distance between the front and the back wheels, used to turn steering into a turning rate
	const float wheelBase = 3f;

	// How often the owner sends the vehicle's movement to others, in seconds
	const float syncInterval = 0.25f;

	/// <summary>
	/// Engine input (-1 to 1) and steering input (-1 to 1) set by the AI or by an input script.
	/// </summary>

	[System.NonSerialized] public float baseEnginePower = 0f;
	[System.NonSerialized] public float baseSteerPower = 0f;

	/// <summary>
	/// Whether the brakes are held. The engine gives no power while braking.
	/// </summary>

	[System.NonSerialized] public bool brake = false;

	/// <summary>
	/// Deceleration applied by the brakes, in units per second squared.
	/// </summary>

	public float brakeTorque = 1f;

	/// <summary>
	/// Prefab created when the vehicle explodes.
	/// </summary>

	public GameObject explosionPrefab;

	/// <summary>
	/// Objects hidden when the vehicle explodes.
	/// </summary>

	public GameObject[] disableOnExplosion;

	/// <summary>
	/// Particles emitted as the vehicle moves, and the sound of its engine.
	/// </summary>

	public ParticleSystem[] dustEmitters;
	public AudioSource engineSound;

	protected Transform mTrans;
	protected Rigidbody mRb;
	protected CarWheel[] mWheels;
	protected Color[] mEmitterColors;
	protected Vector2 mMove = Vector2.zero;
	protected float mBrakeRelease = 0f;
	protected float mNextSync = 0f;
	protected float mAlpha = 0f;
	protected float mMaxVolume = 1f;
	protected bool mIsGrounded = true;
	[System.NonSerialized] bool mExploded = false;

	/// <summary>
	/// Movement input: X is steering and Y is the engine, both from -1 to 1.
	/// </summary>

	public Vector2 moveAxis
	{
		get
		{
			return new Vector2(Mathf.Clamp(mMove.x + baseSteerPower, -1f, 1f),
				Mathf.Clamp(mMove.y + baseEnginePower, -1f, 1f));
		}
	}

	/// <summary>
	/// Engine and steering power actually applied.
	/// </summary>

	public virtual float effectiveEnginePower { get { return moveAxis.y; } }
	public virtual float effectiveSteerPower { get { return moveAxis.x; } }

	/// <summary>
	/// Whether a player controls this vehicle.
	/// </summary>

	public virtual bool playerControlled { get { return player != null; } }

	/// <summary>
	/// Top speed in units per second, steering angle of the wheels in degrees, and the turning rate when not moving.
	/// </summary>

	public virtual float maximumSpeed { get { return 4f; } }
	public virtual float steeringWheelAngle { get { return 30f; } }
	public virtual float stationaryTurning { get { return 1f; } }

	/// <summary>
	/// Deceleration applied by the brakes right now.
	/// </summary>

	protected virtual float activeBrakeTorque { get { return (brake || mBrakeRelease > Time.time) ? brakeTorque : 0f; } }

	/// <summary>
	/// Whether the wheels stop following the steering while reversing, and whether steering is flipped while reversing.
	/// </summary>

	protected virtual bool freezeWheelRotationInReverse { get { return false; } }
	protected virtual bool flipTurningInReverse { get { return true; } }

	/// <summary>
	/// Forward direction, and the forward direction flattened onto the horizontal plane.
	/// </summary>

	public Vector3 forward { get { return mTrans.rotation * Vector3.forward; } }

	public Vector3 flatForward
	{
		get
		{
			Vector3 fw = mTrans.rotation * Vector3.forward;
			fw.y = 0f;
			return (fw.sqrMagnitude > 0.0001f) ? fw.normalized : Vector3.forward;
		}
	}

	/// <summary>
	/// Horizontal velocity.
	/// </summary>

	public Vector3 movementVelocity
	{
		get
		{
			Vector3 v = (mRb != null) ? mRb.velocity : Vector3.zero;
			v.y = 0f;
			return v;
		}
	}

	/// <summary>
	/// Speed along the forward direction, in units per second. Negative when reversing.
	/// </summary>

	public float currentSpeed { get { return Vector3.Dot(movementVelocity, flatForward); } }

	/// <summary>
	/// Speed relative to the top speed, from -1 to 1.
	/// </summary>

	public float relativeMovementSpeed { get { return Mathf.Clamp(currentSpeed / Mathf.Max(0.01f, maximumSpeed), -1f, 1f); } }

	/// <summary>
	/// Relative speed as the engine sees it: the closer to 1, the less the engine adds.
	/// </summary>

	protected virtual float relativeSpeed { get { return relativeMovementSpeed; } }

	/// <summary>
	/// Cache the references.
	/// </summary>

	protected virtual void Awake ()
	{
		mTrans = transform;
		mRb = GetComponent<Rigidbody>();
		if (mRb == null) mRb = gameObject.AddComponent<Rigidbody>();
		mWheels = GetComponentsInChildren<CarWheel>();

		if (dustEmitters != null)
		{
			mEmitterColors = new Color[dustEmitters.Length];
			for (int i = 0; i < dustEmitters.Length; ++i) mEmitterColors[i] = dustEmitters[i].startColor;
		}
		if (engineSound != null) mMaxVolume = engineSound.volume;
	}

	protected void Start () { OnStart(); }

	/// <summary>
	/// Called once, when the vehicle starts.
	/// </summary>

	protected virtual void OnStart () { }

	/// <summary>
	/// The owner reads its input; everyone updates the effects.
	/// </summary>

	protected override void Update ()
	{
		base.Update();
		if (isMine) UpdateMoveAxes();
		OnUpdate();
		UpdateEngineSound();
	}

	/// <summary>
	/// Per-frame effects: the wheels' and the vehicle's emitters.
	/// </summary>

	protected virtual void OnUpdate () { UpdateWheelEmitters(); }

	/// <summary>
	/// Read the movement input into mMove. Vehicles without a driver are moved by the base engine and steer power alone.
	/// </summary>

	protected virtual void UpdateMoveAxes () { }

	/// <summary>
	/// Update the emitters based on how fast the vehicle moves.
	/// </summary>

	protected virtual void UpdateWheelEmitters ()
	{
		mAlpha = Mathf.Lerp(mAlpha, Mathf.Clamp01(Mathf.Abs(relativeMovementSpeed)), Time.deltaTime * 3f);
		UpdateEmitters(isActive, mAlpha);
	}

	/// <summary>
	/// Turn the dust emitters on or off, fading their color by the specified alpha.
	/// </summary>

	protected virtual void UpdateEmitters (bool enable, float alpha)
	{
		if (dustEmitters == null) return;

		for (int i = 0; i < dustEmitters.Length; ++i)
		{
			ParticleSystem ps = dustEmitters[i];
			Color c = mEmitterColors[i];
			c.a *= alpha;
			ps.startColor = c;
			ps.enableEmission = enable;
		}
	}

	/// <summary>
	/// Engine sound gets louder with speed.
	/// </summary>

	protected virtual void UpdateEngineSound ()
	{
		if (engineSound != null)
			engineSound.volume = Mathf.Lerp(engineSound.volume, isActive ? Mathf.Abs(relativeMovementSpeed) * mMaxVolume : 0f, Time.deltaTime * 3f);
	}

	/// <summary>
	/// Stop the engine input and hold the brakes for a moment.
	/// </summary>

	public virtual void ForceBrake ()
	{
		mMove.y = 0f;
		baseEnginePower = 0f;
		mBrakeRelease = Time.time + 1f;
	}

	/// <summary>
	/// Physics update: apply the vehicle's forces, then let the owner send its movement to others.
	/// </summary>

	protected virtual void FixedUpdate ()
	{
		if (!mRb.isKinematic) OnFixedUpdate();
		if (isActive && mNextSync < Time.time) Sync();
	}

	/// <summary>
	/// Apply the engine, brakes and steering to the rigidbody.
	/// </summary>

	protected virtual void OnFixedUpdate ()
	{
		mIsGrounded = mTrans.position.y < 1f;
		if (!isActive || !mIsGrounded) return;

		float dt = Time.deltaTime;
		float speed = currentSpeed;
		float steer = effectiveSteerPower;
		float power = (brake || mBrakeRelease > Time.time) ? 0f : effectiveEnginePower;
		if (flipTurningInReverse && speed < 0f) steer = -steer;

		// The wheels follow the steering
		if (mWheels != null && !(freezeWheelRotationInReverse && speed < -0.1f))
			for (int i = 0; i < mWheels.Length; ++i)
				if (mWheels[i] != null) mWheels[i].UpdateWheel(steer);

		// Engine: the closer to the top speed, the less the engine adds
		Vector3 fwd = flatForward;
		float rel = relativeSpeed;
		float room = 1f - Mathf.Clamp01((power < 0f) ? -rel : rel);
		Vector3 force = fwd * (power * room * maximumSpeed);

		// Brakes work against the current movement
		Vector3 vel = movementVelocity;
		float mag = vel.magnitude;
		if (mag > 0.0001f) force -= vel * (Mathf.Min(activeBrakeTorque, mag / Mathf.Max(dt, 0.0001f)) / mag);
		mRb.AddForce(force * mRb.mass);

		// The hull doesn't slide sideways
		Vector3 right = Vector3.Cross(Vector3.up, fwd);
		mRb.velocity -= right * (Vector3.Dot(vel, right) * Mathf.Clamp01(dt * 3f));

		// Turning while moving follows the steering angle; turning in place is up to TurnInPlace, and with the steering
		// let go the turning dies out even when not moving
		float yaw = steer * steeringWheelAngle * Mathf.Deg2Rad * speed / wheelBase;
		Vector3 av = mRb.angularVelocity;
		av.y = Mathf.Lerp(av.y, yaw, Mathf.Clamp01(dt * 4f * ((steer != 0f) ? Mathf.Abs(rel) : 1f)));
		mRb.angularVelocity = av;
		if (steer != 0f) TurnInPlace(steer);
	}

	/// <summary>
	/// Turn without moving.
	/// </summary>

	protected virtual void TurnInPlace (float turn)
	{
		mRb.AddRelativeTorque(0f, turn * stationaryTurning * (1f - Mathf.Abs(relativeSpeed)) * mRb.mass, 0f);
	}

	/// <summary>
	/// Send the vehicle's movement to others now, if it's ours.
	/// </summary>

	public void Sync ()
	{
		if (!isMine) return;
		mNextSync = Time.time + syncInterval;
		SyncNow();
	}

	/// <summary>
	/// Send the vehicle's position, rotation and velocity to others.
	/// </summary>

	protected virtual void SyncNow ()
	{
		if (isActive) tno.Send("OnSyncVehicle", Target.OthersSaved, mTrans.position, mTrans.rotation, mRb.velocity);
	}

	[RFC] protected void OnSyncVehicle (Vector3 pos, Quaternion rot, Vector3 vel) { MoveLocal(pos, rot, vel); }

	/// <summary>
	/// Place the vehicle where its owner says it is.
	/// </summary>

	public void MoveLocal (Vector3 pos, Quaternion rot, Vector3 vel)
	{
		mTrans.position = pos;
		mTrans.rotation = rot;
		mRb.position = pos;
		mRb.rotation = rot;
		if (!mRb.isKinematic) mRb.velocity = vel;
	}

	/// <summary>
	/// Push the vehicle away from an explosion.
	/// </summary>

	public virtual void AddExplosionForce (float force, Vector3 pos, float forceRadius)
	{
		if (isActive) mRb.AddExplosionForce(force, pos, forceRadius);
	}

	/// <summary>
	/// Blow up the vehicle on every client.
	/// </summary>

	public void Explode ()
	{
		if (!mExploded) tno.Send("OnExplode", Target.All);
	}

	[RFC]
	protected void OnExplode ()
	{
		if (mExploded) return;
		mExploded = true;
		if (health > 0f || secondaryHealth > 0f) OnSetHP(0f, 0f);
		OnCreateExplosion();
		OnDeath(this);
	}

	/// <summary>
	/// Create the explosion effect.
	/// </summary>

	protected virtual void OnCreateExplosion ()
	{
		if (disableOnExplosion != null)
			for (int i = 0; i < disableOnExplosion.Length; ++i)
				if (disableOnExplosion[i] != null) disableOnExplosion[i].SetActive(false);

		if (explosionPrefab != null)
		{
			GameObject go = Drararix.DynamicRoot.Create(explosionPrefab, mTrans.position, Quaternion.LookRotation(flatForward));
			Destroy(go, 4f);
		}
	}

	/// <summary>
	/// Notification of the vehicle's death (the vehicle is passed along).
	/// </summary>

	protected virtual void OnDeath (Vehicle v) { }

	/// <summary>
	/// Notification of the vehicle coming back after its death.
	/// </summary>

	protected virtual void OnRespawn (Vehicle v) { mExploded = false; }
}
