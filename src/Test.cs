/*
 * Pressing F appends one long colour-tagged sample line to this object's UITextList, to check how
 * it is displayed.
 */
using UnityEngine;
public class Test : MonoBehaviour
{
    void Update ()
    {
        if (Input.GetKeyDown(KeyCode.F))
        {
            GetComponent<UITextList>().Add("[00FF00]Blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah blah[-]");
        }
    }
}
