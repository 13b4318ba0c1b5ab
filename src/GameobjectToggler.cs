/*
 * Flips the active state of every object in toggleObjects each time the assigned button is
 * clicked.
 */
using UnityEngine;

public class GameobjectToggler : MonoBehaviour {
    public GameObject[] toggleObjects;
    public tk2dUIItem butt;

    private void Start() {
        butt.OnClick += toggleItems;
    }

    void toggleItems() {
        foreach (GameObject item in toggleObjects) {
            item.SetActive(!item.activeSelf);
        }
    }
}
