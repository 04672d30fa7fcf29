/*
 * Declares a MonoBehaviour component whose Update does nothing.
 */
using UnityEngine;

public class Permanent : MonoBehaviour {

    void Update() {

    }
}
