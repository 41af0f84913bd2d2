/*
 * An empty marker component that carries no data or behaviour.
 */
using UnityEngine;
public class T4MPartSC : MonoBehaviour {

}
