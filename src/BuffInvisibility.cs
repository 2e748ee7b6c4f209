/*
 * Marker buff that adds nothing to the Buff base class.
 */
using UnityEngine;

public class BuffInvisibility : Buff {}
