// Stand-in for the Unity engine (UnityEngine): the UnityEngine.UI namespace, only imported by the game.
namespace UnityEngine.UI
{
}
