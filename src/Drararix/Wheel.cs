using UnityEngine;

namespace Drararix
{
	/// <summary>
	/// A wheel of a car, kicking up dust while it's on the ground.
	/// </summary>

	public class Wheel : MonoBehaviour
	{
		/// <summary>
		/// Dust emitted by the wheel.
		/// </summary>

		public ParticleSystem emitter;

		/// <summary>
		/// Emit dust with the specified strength while active.
		/// </summary>

		public void UpdateEmitter (float alpha, bool active)
		{
			if (emitter != null) emitter.enableEmission = active && alpha > 0.01f;
		}
	}
}
