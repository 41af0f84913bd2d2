/*
 * Holds inspector-editable records that each pair an animation clip name with an event name, a
 * whole-second time and an optional integer parameter. Static key and clip lists sit beside them
 * and are shared by every instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AnimationEventBinder : MonoBehaviour
	{
		[Serializable]
		public class AnimationEventBinderData {

			public string sAnimationClipName;
			public string sEventName;
			public int iTimeInSeconds;
			public int iParam1 = -1;

			public AnimationEventBinderData( string sAnimationClipName, string sEventName, int iTimeInSeconds, int iParam1 = -1 )
			{
				// Set leaves iParam1 alone, so the constructor assigns it afterwards; -1 is the
				// default when no parameter is given.
				Set( sAnimationClipName, sEventName, iTimeInSeconds );
				this.iParam1 = iParam1;
			}
			
			public void Set( string sAnimationClipName, string sEventName, int iTimeInSeconds )
			{
				this.sAnimationClipName = sAnimationClipName;
				this.sEventName = sEventName;
				this.iTimeInSeconds = iTimeInSeconds;
			}
			
			public string GetCompleteClipName()
			{
				// Joins the four fields with no separator; e.g. "Run", "Step", 2 and -1 give
				// "RunStep2-1".
				return sAnimationClipName + sEventName + iTimeInSeconds + iParam1;
			}
		}
		
		[SerializeField]
		public AnimationEventBinderData[] m_AnimationEventBinder = new AnimationEventBinderData[0];
		
		
		[SerializeField]
		public string m_sAnimationClipNameKey = string.Empty;
			
		
		public static List<string> m_sKeysBinded;
		public static List<AnimationClip> m_sEventsBinded;


		void Start () {
		
		}


		static public void Clear()
		{
			// Empties only the key list; the clip list is left as it is.
			if( m_sKeysBinded != null )
			{
				m_sKeysBinded.Clear();
			}
		}
	}
