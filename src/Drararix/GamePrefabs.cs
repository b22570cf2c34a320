/*
 * Holds inspector-assigned cannonball prefabs, a splash effect and two physics materials on one
 * scene component, and exposes that component through a static reference so other code can reach
 * these assets.
 */
using UnityEngine;

namespace Drararix
{
	public class GamePrefabs : MonoBehaviour
	{
		static public GamePrefabs instance;

		public GameObject regularCannonball;
		public GameObject critCannonball;
		public GameObject corrosiveCannonball;
		public GameObject shreddingCannonball;
		public GameObject explosiveCannonball;

		public GameObject regularCannonballB;
		public GameObject critCannonballB;
		public GameObject corrosiveCannonballB;
		public GameObject shreddingCannonballB;
		public GameObject explosiveCannonballB;

		public GameObject cannonballSplash;
		public PhysicMaterial hullMat;
		public PhysicMaterial noFrictionMat;

		/// <summary>
		/// The static reference stays null until this runs; if several of these components exist,
		/// the last to wake replaces it.
		/// </summary>
		void Awake () { instance = this; }
	}
}
