/*
 * MonoBehaviour whose only member is a public logging flag, false by default.
 */
using UnityEngine;

public class FuseAPI_Unibill_iOS : MonoBehaviour
{
	public bool logging = false;
}
