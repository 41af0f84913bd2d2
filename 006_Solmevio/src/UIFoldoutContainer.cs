/*
 * Switches a panel between a folded state (content hidden) and an unfolded state (content shown),
 * with one button visible in each state and both buttons toggling it. Awake collects the child
 * position animators, and Start registers the buttons and applies the initial state. SetFoldout
 * either swaps the objects at once or runs the animators through a coroutine. When folding, the
 * swap waits for the animation to end. When unfolding, the swap happens first and the animation
 * follows.
 */
using System.Collections;
using UnityEngine;

public class UIFoldoutContainer : AutoReferenceMonoBehaviour
{
	protected enum INITIAL_STATE { NoChange, Foldout, Visible }

	[SerializeField]
	protected UIButton m_buttonWhenFolded;

	[SerializeField]
	protected UIButton m_buttonWhenNotFolded;

	[SerializeField]
	protected GameObject m_pFoldedContent;

	[SerializeField]
	protected string m_sAudioName;

	[SerializeField]
	protected INITIAL_STATE m_eDefaultState;

	protected AnimatePositionData[] m_vAnimators;

	protected bool m_bFoldout;


	#region Unity
	protected void Awake()
	{
		ScanAnimations();
	}

	protected void Start()
	{
		InitInput();

		if (m_eDefaultState == INITIAL_STATE.NoChange)
		{
			if (m_pFoldedContent != null)
			{
				// Derives the state from the content's current visibility; with no content
				// assigned, the state stays false (unfolded).
				m_bFoldout = !m_pFoldedContent.activeSelf;
			}
		}
		else if (m_eDefaultState == INITIAL_STATE.Foldout)
		{
			m_bFoldout = true;
		}
		else if(m_eDefaultState == INITIAL_STATE.Visible)
		{
			m_bFoldout = false;
		}

		SetFoldout(m_bFoldout);
	}
	#endregion

	#region Scan and init
	public void ScanAnimations()
	{
		// Passing true includes inactive children, so animators under hidden content are found
		// too.
		m_vAnimators = GetComponentsInChildren<AnimatePositionData>(true);
	}

	protected void InitInput()
	{
		if (m_buttonWhenFolded != null)
		{
			m_buttonWhenFolded.AddInputDelegate(OnInputFoldout);
		}
		if (m_buttonWhenNotFolded != null)
		{
			m_buttonWhenNotFolded.AddInputDelegate(OnInputFoldout);
		}
	}
	#endregion

	#region Input
	protected void OnInputFoldout(ref POINTER_INFO ptr)
	{
		// Presses made while any animator is still running are dropped, so the state cannot flip
		// mid-animation.
		if (ptr.evt == Defs.GUI_PRESS_EVENT && !IsAnimating())
		{
			PlayClickAudio();

			SetFoldout(!IsFoldedOut(), true);
		}
	}
	#endregion

	public void SetFoldout(bool bFoldout, bool bAnimate = false)
	{
		m_bFoldout = bFoldout;

		if (bAnimate)
		{
			if (bFoldout)
			{
				// The content stays visible while it animates closed; the callback makes the
				// non-animated call that hides it afterwards. The flag is already true, so
				// IsFoldedOut reports the new state during the animation.
				AnimateFold(true, () => { SetFoldout(true); });
			}
			else
			{
				// The content is activated before animating, so the animators run on visible
				// objects.
				SetFoldout(false);
				AnimateFold(false);
			}
		}
		else
		{
			if (m_buttonWhenFolded != null)
			{
				m_buttonWhenFolded.gameObject.SetActive(bFoldout);
			}
			if (m_buttonWhenNotFolded != null)
			{
				m_buttonWhenNotFolded.gameObject.SetActive(!bFoldout);
			}
			if (m_pFoldedContent != null)
			{
				m_pFoldedContent.gameObject.SetActive(!bFoldout);
			}
		}
	}

	public bool IsFoldedOut()
	{
		bool bResult = false;
		if (m_bFoldout)
		{
			bResult = true;
		}

		return bResult;
	}

	public bool IsAnimating()
	{
		bool bAnimate = false;

		if (m_vAnimators != null)
		{
			for (int i = 0; i < m_vAnimators.Length; ++i)
			{
				if (m_vAnimators[i] != null && m_vAnimators[i].IsAnimating())
				{
					bAnimate = true;
					break;
				}
			}
		}

		return bAnimate;
	}

	protected void AnimateFold(bool bFold, System.Action delOnFinish = null)
	{
		StartCoroutine(_Animate(bFold, delOnFinish));
	}

	protected IEnumerator _Animate(bool bFold, System.Action delOnFinish)
	{
		if (m_vAnimators != null)
		{
			foreach(AnimatePositionData animator in m_vAnimators)
			{
				if (animator != null)
				{
					if (bFold)
						animator.Do(true);
					else
						animator.Do(false);
				}
			}

			// Waits one frame and then 0.2 s, presumably so the animators have begun, then polls
			// every frame until none reports animating. With no animators, the callback runs
			// immediately.
			yield return null;
			yield return new WaitForSeconds(0.2f);
			do
			{
				yield return null;
			} while (IsAnimating());
		}

		if (delOnFinish != null)
		{
			delOnFinish();
		}
	}

	protected void PlayClickAudio()
	{
		if (VelsaniaAudioList.GetInstance() != null)
		{
			string sAudioClip;
			if(string.IsNullOrEmpty(m_sAudioName))
			{
				// Falls back to this clip name when none is configured.
				sAudioClip = "Click_Positive";
			}
			else
			{
				sAudioClip = m_sAudioName;
			}

			VelsaniaAudioList.GetInstance().Play(sAudioClip, 0f, null);
		}
	}
}
