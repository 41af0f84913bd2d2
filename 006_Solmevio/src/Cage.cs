/*
 * Building type that adds nothing to BaseBuilding; all its behaviour is inherited.
 */
using UnityEngine;

public class Cage : BaseBuilding
{
	
}
