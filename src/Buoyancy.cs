/*
 * Keeps a rigidbody afloat by pushing it up at each buoyancy point that sits below a flat water
 * level, with a push proportional to depth, and optionally adds a wind push every physics step.
 * FixedUpdate clears the floating flag and then rebuilds it each step, so comparing it with the
 * previous step finds the moments of entering or leaving the water. On entry it starts the ripple
 * and splash effects and swaps in heavy drag. On exit it restores the drag values saved at entry.
 */
using UnityEngine;

/// <summary>
/// Script used by all floating boats.
/// </summary>

public class Buoyancy : MonoBehaviour
{
	/// <summary>
	/// Points to test for immersion. When this is null or empty, the object's own position is used
	/// as a single point.
	/// </summary>
	public Transform[] points;
	public float waterLevel = 0f;
	/// <summary>
	/// Amplitude of a position-based ripple in the lift. The two sines add up to between -2 and 2,
	/// so 0.01 scales the force between 0.98 and 1.02.
	/// </summary>
	[Range(0f, 0.5f)] public float forceFluctuation = 0.01f;
	public float forceAmount = 1f;
	public bool dragPenalty = true;
	public bool randomCenterOfMass = false;
	public bool accountForWind = true;

	public Transform particleRoot;
	public ParticleSystem ripples;
	public ParticleSystem splash;

	Transform mTrans;
	Rigidbody mRb;
	GameObject mChild;
	bool mFloating = false;
	/// <summary>
	/// Rigidbody drag values saved on the step the object enters the water, so they can be restored
	/// when it leaves.
	/// </summary>
	float mDrag = 0f;
	float mAngDrag = 0f;

	public bool isFloating { get { return mFloating; } }

	void Start ()
	{
		mTrans = transform;
		// The rigidbody may live on a parent object. If none is found, FixedUpdate skips all
		// forces but still runs the particle logic.
		mRb = NGUITools.FindInParents<Rigidbody>(gameObject);

		if (ripples != null) ripples.enableEmission = false;
		if (splash != null) splash.enableEmission = false;
		if (particleRoot != null) particleRoot.rotation = Quaternion.identity;

		if (randomCenterOfMass)
		{
			float offset = 0.1f;
			TNObject t = GetComponent<TNObject>();
			// Seeding from the network object's uid gives the same center-of-mass offset on every
			// machine that shares that uid. Without one, the seed is random.
			uint seed = (t != null) ? t.uid : (uint)Random.Range(0, 100000);
			RandomGenerator rand = new RandomGenerator(seed);
			mRb.centerOfMass += new Vector3(rand.Range(-offset, offset), rand.Range(-offset, offset), rand.Range(-offset, offset));
		}
	}

	void OnDestroy ()
	{
		if (mChild != null)
		{
			ParticleEmitter[] emitters = mChild.GetComponentsInChildren<ParticleEmitter>();
			for (int i = 0, imax = emitters.Length; i < imax; ++i) emitters[i].emit = false;
			Destroy(mChild, 2f);
		}
	}

	void OnDisable ()
	{
		if (mChild != null)
		{
			FollowTarget ft = mChild.GetComponent<FollowTarget>();

			if (ft != null)
			{
				ft.target = null;
				ParticleEmitter[] emitters = ft.GetComponentsInChildren<ParticleEmitter>();
				for (int i = 0, imax = emitters.Length; i < imax; ++i) emitters[i].emit = false;
				Destroy(mChild, 2f);
			}
			else Destroy(mChild);
			mChild = null;
		}
	}

	void FixedUpdate ()
	{
		if (particleRoot != null) particleRoot.rotation = Quaternion.identity;

		bool wasFloating = mFloating;
		mFloating = false;

		if (mRb != null)
		{
			// If no buoyancy points are set up, use the object's center instead
			if (points == null || points.Length == 0)
			{
				Vector3 pos = mTrans.position;

				if (pos.y < waterLevel)
				{
					mFloating = true;
					// A zero fluctuation skips the sine calls and uses a flat scale of 1.
					float scale = (forceFluctuation == 0f ? 1f : 1f + forceFluctuation * (
						Mathf.Sin(pos.x * 5.5836f) +
						Mathf.Sin(pos.z * 3.2654f)
						));

					float force = forceAmount * scale;
					float depth = waterLevel - pos.y;
					mRb.AddForceAtPosition(Vector3.up * (depth * force), pos);
				}
			}
			else
			{
				for (int i = 0, imax = points.Length; i < imax; ++i)
				{
					Vector3 pos = points[i].position;

					if (pos.y < waterLevel)
					{
						mFloating = true;
						float scale = (forceFluctuation == 0f ? 1f : 1f + forceFluctuation * (
							Mathf.Sin(pos.x * 5.5836f) +
							Mathf.Sin(pos.z * 3.2654f)
						));

						// The total force is split evenly across the points. For example,
						// forceAmount 1 with 4 points and a point 0.5 below the water gives 0.25 ×
						// 0.5 = 0.125 of lift times the scale.
						float force = forceAmount / points.Length * scale;
						float depth = waterLevel - pos.y;
						mRb.AddForceAtPosition(Vector3.up * (depth * force), pos);
					}
				}
			}

			// Account for wind, if enabled
			if (accountForWind)
			{
				Vector3 dir;
				float amount;
				GameWind.GetAt(mTrans.position, out dir, out amount);

				// When above water, let's have the wind push the boat around a bit
				int count = (points != null && points.Length > 0) ? points.Length : 1;
				// Wind scales with the point count, the same count that splits buoyancy, so with
				// forceAmount 1, 4 points and wind amount 2 the push is 2 × 0.01 × 4 = 0.08 along
				// dir.
				Vector3 force = dir * (amount * 0.01f * count * forceAmount);
				mRb.AddForce(force);
			}
		}

		// Play particles
		if (mFloating != wasFloating)
		{
			// Turns ripples off on leaving the water and on when entering it.
			if (ripples != null) ripples.enableEmission = mFloating;

			if (mFloating)
			{
				if (ripples != null)
				{
					ripples.enableEmission = true;
					ripples.Emit(1);
					ripples.Play();
				}

				if (splash != null)
				{
					splash.enableEmission = true;
					splash.Stop();
					splash.Play();
				}

				if (mRb != null)
				{
					// The drag values are saved even when dragPenalty is off. They are restored
					// only when it is on, so the values read here are what is put back on exit.
					mDrag = mRb.drag;
					mAngDrag = mRb.angularDrag;

					if (dragPenalty)
					{
						mRb.drag = 5f;
						mRb.angularDrag = 5f;
					}
				}
			}
			else if (dragPenalty && mRb != null)
			{
				mRb.drag = mDrag;
				mRb.angularDrag = mAngDrag;
			}
		}
	}
}
