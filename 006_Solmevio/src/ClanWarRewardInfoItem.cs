/*
 * An empty component: its Start and Update bodies hold no code.
 */
using UnityEngine;

public class ClanWarRewardInfoItem : MonoBehaviour 
{

	void Start () 
	{
		
	}
	
	void Update () 
	{
		
	}
}
