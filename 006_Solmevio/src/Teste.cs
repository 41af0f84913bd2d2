/*
 * Declares an empty component with no fields or Unity callbacks.
 */
using UnityEngine;
using UI;

public class Teste : MonoBehaviour {
}
