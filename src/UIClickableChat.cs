/*
 * Declares a component that requires a UILabel and has no behaviour of its own.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UIClickableChat : MonoBehaviour
{

}
