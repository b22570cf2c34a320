/*
 * After an optional delay, emits one burst sized between the emitter's min and max emission, then
 * removes itself. Automatic emission is off.
 */
using UnityEngine;

/// <summary>
/// Play some particles.
/// </summary>

[RequireComponent(typeof(ParticleEmitter))]
public class ExplosionParticles : MonoBehaviour
{
	public float delay = 0f;

	ParticleEmitter mEm;

	void Awake ()
	{
		mEm = GetComponent<ParticleEmitter>();
		mEm.emit = false;
	}

	System.Collections.IEnumerator Start ()
	{
		if (delay > 0) yield return new WaitForSeconds(delay);
		mEm.Emit(Mathf.RoundToInt(Random.Range(mEm.minEmission, mEm.maxEmission)));
		Destroy(this);
	}
}
