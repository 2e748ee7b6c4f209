// Stand-in for the remaining inert engine holders: Light, Cloth, Gizmos.
namespace UnityEngine
{
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	/// <summary>A light source: keeps its settings.</summary>
	public sealed class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
		public LightShadows shadows = LightShadows.None;
		public float shadowStrength = 1f;
	}

	/// <summary>Cloth simulation component: keeps its settings (no simulation).</summary>
	public class Cloth : Component
	{
		public bool enabled = true;
		public Vector3 externalAcceleration;
		public Vector3 randomAcceleration;
	}

	/// <summary>Editor gizmo drawing: keeps the colour and matrix, draws nothing.</summary>
	public sealed class Gizmos
	{
		static public Color color = Color.white;
		static public Matrix4x4 matrix = Matrix4x4.identity;

		static public void DrawCube (Vector3 center, Vector3 size) { }
		static public void DrawWireCube (Vector3 center, Vector3 size) { }
	}
}
