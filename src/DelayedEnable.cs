/*
 * Activates the target object after the configured number of seconds passes.
 */
using UnityEngine;
using System.Collections;

public class DelayedEnable : MonoBehaviour
{
	public GameObject target;
	public float seconds;
	IEnumerator Start () { yield return new WaitForSeconds(seconds); target.SetActive(true); }
}
