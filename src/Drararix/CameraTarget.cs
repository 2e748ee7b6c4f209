using UnityEngine;

namespace Drararix
{
	/// <summary>
	/// The vehicle the camera currently follows.
	/// </summary>

	static public class CameraTarget
	{
		/// <summary>
		/// Vehicle followed by the camera, set along with the follow camera's target.
		/// </summary>

		static public Vehicle target;
	}
}
