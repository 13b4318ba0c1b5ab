// Stands in for 2D Toolkit's tk2dUITextInput: a text field holding its text and its empty-field hint.
using UnityEngine;

public class tk2dUITextInput : MonoBehaviour
{
    public string emptyDisplayText = "";

    public string Text { get; set; } = "";
}
