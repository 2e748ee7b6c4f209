/*
 * Marker buff with no effect beyond Buff's registration, notification and expiry.
 */
using UnityEngine;

public class BuffBlackFlag : Buff
{
}
