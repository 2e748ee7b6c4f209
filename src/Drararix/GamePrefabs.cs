/*
 * Publishes the most recently awakened component through a static field so any code can reach
 * these shared assets.
 */
using UnityEngine;
namespace Drararix
{
	/// <summary>
	/// Keeps track of a few key game prefabs.
	/// </summary>

	public class GamePrefabs : MonoBehaviour
	{
		static public GamePrefabs instance;
		public GameObject cannonballSplash;
		public PhysicMaterial hullMat;
		public PhysicMaterial noFrictionMat;
		void Awake () { instance = this; }
	}
}
