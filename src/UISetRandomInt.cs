/*
 * On click, writes a random number from rg.Range(0, int.MaxValue) into the input and submits it,
 * seeding the generator from the real time in milliseconds.
 */
using UnityEngine;

/// <summary>
/// Attaching this script to a widget will make it randomize the integer in the specified UIInput field when clicked.
/// </summary>

public class UISetRandomInt : MonoBehaviour
{
	public UIInput input;

	void OnClick ()
	{
		RandomGenerator rg = new RandomGenerator();
		rg.SetSeed((uint)Mathf.RoundToInt(RealTime.time * 1000f));
		input.value = rg.Range(0, int.MaxValue).ToString();
		input.Submit();
	}
}
