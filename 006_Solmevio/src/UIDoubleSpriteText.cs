/*
 * A text sprite that runs its base Awake only while the game is playing, and skips it in the
 * editor.
 */
using UnityEngine;

public class UIDoubleSpriteText : SpriteText 
{
	protected override void Awake ()
	{
		if(!Application.isPlaying)
			return;
		
		base.Awake ();
	}
}
