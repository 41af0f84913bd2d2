/*
 * Moves the object along x by 0.2 units each frame and reverses direction once it passes 20 units
 * either side of where it stood at Start.
 */
using UnityEngine;

public class PralaEPraca : MonoBehaviour {

	Vector3 pPos;
	float fVel;
	float VEL = 0.2f;

	bool bMove = true;

	// Use this for initialization
	void Start () 
	{
		pPos = transform.position;
		fVel = VEL;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (bMove) 
		{
			transform.position += new Vector3 (fVel, 0, 0);		
		
			if(fVel > 0)
			{
				if(transform.position.x > pPos.x + 20)
				{
					fVel = -VEL;
				}
			}
			if(fVel < 0)
			{
				if(transform.position.x < pPos.x - 20)
				{
					fVel = VEL;
				}
			}
		}
	}
}
