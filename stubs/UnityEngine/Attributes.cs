// Stand-in for the UnityEngine script attributes (inspector and component hints); only RequireComponent is acted upon.
using System;

namespace UnityEngine
{
/// <summary>Serialize a non-public field (Instantiate copies it).</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

/// <summary>Inspector hint.</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class HideInInspector : Attribute { }

/// <summary>AddComponent first adds the listed components when missing.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
	internal Type[] mTypes;
	public RequireComponent (Type requiredComponent) { mTypes = new Type[] { requiredComponent }; }
	public RequireComponent (Type requiredComponent, Type requiredComponent2) { mTypes = new Type[] { requiredComponent, requiredComponent2 }; }
	public RequireComponent (Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { mTypes = new Type[] { requiredComponent, requiredComponent2, requiredComponent3 }; }
}

/// <summary>Editor hint.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ExecuteInEditMode : Attribute { }

/// <summary>Editor hint.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class AddComponentMenu : Attribute
{
	public AddComponentMenu (string menuName) { }
	public AddComponentMenu (string menuName, int order) { }
}

/// <summary>Editor hint.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class DisallowMultipleComponent : Attribute { }

/// <summary>Editor hint.</summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public sealed class ContextMenu : Attribute
{
	public ContextMenu (string itemName) { }
}

/// <summary>Base of the inspector drawing hints.</summary>
[AttributeUsage(AttributeTargets.Field)]
public abstract class PropertyAttribute : Attribute { }

/// <summary>Inspector hint: value range.</summary>
public sealed class RangeAttribute : PropertyAttribute
{
	public readonly float min;
	public readonly float max;
	public RangeAttribute (float min, float max) { this.min = min; this.max = max; }
}

/// <summary>Inspector hint.</summary>
public sealed class HeaderAttribute : PropertyAttribute
{
	public HeaderAttribute (string header) { }
}

/// <summary>Inspector hint.</summary>
public sealed class TooltipAttribute : PropertyAttribute
{
	public TooltipAttribute (string tooltip) { }
}

/// <summary>Inspector hint.</summary>
public sealed class MultilineAttribute : PropertyAttribute
{
	public MultilineAttribute () { }
	public MultilineAttribute (int lines) { }
}

/// <summary>Inspector hint.</summary>
public sealed class TextAreaAttribute : PropertyAttribute
{
	public TextAreaAttribute () { }
	public TextAreaAttribute (int minLines, int maxLines) { }
}

/// <summary>Image effect hint.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class ImageEffectOpaque : Attribute { }

/// <summary>Image effect hint.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class ImageEffectTransformsToLDR : Attribute { }
}
