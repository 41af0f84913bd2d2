/*
 * Links resource types to the toggle states of an icon sprite: Thorium is 0, Nano 1, Cash 2. Any
 * other type gives -1, and any other state gives Undefined.
 */
using UnityEngine;

public class ResourceIcon : UISimpleSprite 
{
	public void SetResourceState(RESOURCE_TYPE eResource)
	{
		// A pooled icon may be used before Unity has started it. Awake and Start are called
		// directly so the state can be set at once.
		if(!m_started)
		{
			Awake();
			Start();
		}
		int iResourceIndex = ResourceToStateIndex(eResource);
		SetToggleState(iResourceIndex, false);
	}

	public RESOURCE_TYPE GetResourceState()
	{
		return StateIndexToResource(GetState());
	}

	public static int ResourceToStateIndex(RESOURCE_TYPE eResource)
	{
		switch(eResource)
		{
			case RESOURCE_TYPE.Thorium:
				return 0;
			
			case RESOURCE_TYPE.Nano:
				return 1;
			
			case RESOURCE_TYPE.Cash:
				return 2;
			default:
				return -1;
		}
	}

	public static RESOURCE_TYPE StateIndexToResource(int iResource)
	{
		switch(iResource)
		{
			case 0:
				return RESOURCE_TYPE.Thorium;
			
			case 1:
				return RESOURCE_TYPE.Nano;
			
			case 2:
				return RESOURCE_TYPE.Cash;
			
			default:
				return RESOURCE_TYPE.Undefined;
		}
	}
}
