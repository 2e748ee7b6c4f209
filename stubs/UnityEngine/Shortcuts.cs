// Stand-in for the Unity 4 component shortcut properties of Component and GameObject (rigidbody, collider, renderer ...).
namespace UnityEngine
{
public partial class Component
{
	public Rigidbody rigidbody { get { return mGameObject.rigidbody; } }
	public Collider collider { get { return mGameObject.collider; } }
	public Renderer renderer { get { return mGameObject.renderer; } }
	public AudioSource audio { get { return mGameObject.audio; } }
	public Camera camera { get { return mGameObject.camera; } }
	public Light light { get { return mGameObject.light; } }
	public ParticleSystem particleSystem { get { return mGameObject.particleSystem; } }
	public Animation animation { get { return mGameObject.animation; } }
	public ParticleEmitter particleEmitter { get { return mGameObject.particleEmitter; } }
}

public sealed partial class GameObject
{
	public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
	public Collider collider { get { return GetComponent<Collider>(); } }
	public Renderer renderer { get { return GetComponent<Renderer>(); } }
	public AudioSource audio { get { return GetComponent<AudioSource>(); } }
	public Camera camera { get { return GetComponent<Camera>(); } }
	public Light light { get { return GetComponent<Light>(); } }
	public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
	public Animation animation { get { return GetComponent<Animation>(); } }
	public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
}
}
