using UnityEngine;

namespace Dorvenex.GUI.Leaderboards
{
    /// <summary>
    /// Empty component with no behaviour.
    /// </summary>
    public class FriendsScreen : MonoBehaviour
    {
        // Use this for initialization
        void Start () {
	
        }
	
        // Update is called once per frame
        void Update () {
	
        }
    }
}
