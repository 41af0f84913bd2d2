/*
 * MonoBehaviour whose only member is a public logging flag, false by default.
 */
using UnityEngine;

public class FuseAPI_Prime31StoreKit : MonoBehaviour
{
	public bool logging = false;
}
