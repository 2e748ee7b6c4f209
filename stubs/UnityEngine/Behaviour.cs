// Stand-in for UnityEngine.Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
/// <summary>A component with an enabled flag.</summary>
public class Behaviour : Component
{
	[System.NonSerialized] internal bool mEnabled = true;

	/// <summary>Enabled behaviours get updates; toggling fires OnEnable/OnDisable on MonoBehaviours.</summary>
	public bool enabled
	{
		get { return mEnabled; }
		set
		{
			if (mEnabled == value) return;
			mEnabled = value;
			if (this is MonoBehaviour && !mDestroyed) ((MonoBehaviour)this).UpdateLive();
		}
	}

	/// <summary>Enabled and on an active game object.</summary>
	public bool isActiveAndEnabled { get { return mEnabled && !mDestroyed && gameObject.activeInHierarchy; } }
}
}
