// Stand-in for the Fuse Powered SDK's `FuseAPI` component: the base of the game's platform variants
// (FuseAPI_Stub, FuseAPI_iOS), which call nothing of it.
using UnityEngine;

public class FuseAPI : MonoBehaviour
{
}
