/*
 * Implements a tutorial step that fades a set of sprites in or out and then signals its end. The
 * SetFade overloads pick the direction and a reference object. That object is either a single
 * sprite, added to the list at once, or a panel whose sprites MakeList gathers later. StartStep
 * runs the start delegate, builds the list and starts FadeIn or FadeOut on Manager, so Manager
 * must be assigned first. FadeProcess falls back to a shared black shadow sprite when the list is
 * empty, animates alpha over 0.6 seconds, deactivates the reference after a fade out and calls
 * DoEndDelegate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialSettingsFade : TutorialSettings, ITutorialStep
{
	/// <summary>
	/// Static, so one pooled shadow is spawned once and reused by every fade step.
	/// </summary>
	private static SpriteRoot m_pShadow = null;

	private enum FadeType { In, Out }
	private GameObject m_pReference;
	private float m_fFadeTime;
	private FadeType m_eFadeType;
	private bool m_bJustFirstOne;
	private MonoBehaviour m_pManager;
	/// <summary>
	/// Holds both SpriteRoot and SpriteText entries through IColorable. Entries are only ever
	/// appended, never cleared.
	/// </summary>
	private List<IColorable> m_pListSprites = new List<IColorable>();

	public TutorialSettingsFade(string sName) : base(sName) { }

	public TutorialSettings SetFadeOut(SpriteRoot pSpriteRoot = null)
	{
		if (pSpriteRoot != null)
		{
			m_pReference = pSpriteRoot.gameObject;
			m_pListSprites.Add(pSpriteRoot);

		}
		m_eActionType = ActionType.Fade;
		m_eFadeType = FadeType.Out;
		return this;
	}
	public TutorialSettings SetFadeIn(SpriteRoot pSpriteRoot = null)
	{
		if (pSpriteRoot != null)
		{
			m_pReference = pSpriteRoot.gameObject;
			m_pListSprites.Add(pSpriteRoot);
		}

		m_eActionType = ActionType.Fade;
		m_eFadeType = FadeType.In;
		return this;
	}

	public TutorialSettings SetFadeOut(GameObject pPanel, bool bJustFirstOne = false)
	{
		m_pReference = pPanel;

		m_eActionType = ActionType.Fade;
		m_eFadeType = FadeType.Out;

		m_bJustFirstOne = bJustFirstOne;
		return this;
	}
	public TutorialSettings SetFadeIn(GameObject pPanel, bool bJustFirstOne = false)
	{
		m_pReference = pPanel;

		m_eActionType = ActionType.Fade;
		m_eFadeType = FadeType.In;

		m_bJustFirstOne = bJustFirstOne;
		return this;
	}

	public void MakeList()
	{
		if (m_pReference == null)
		{
			return;
		}

		// With bJustFirstOne only the panel's own SpriteRoot is faded; otherwise every SpriteRoot
		// and SpriteText beneath it is faded.
		if (m_bJustFirstOne)
		{
			SpriteRoot s = m_pReference.gameObject.GetComponent<SpriteRoot>();
			m_pListSprites.Add(s);
		}
		else
		{
			// Passing true includes inactive children, which matters for a fade in because the
			// panel is only activated later in FadeProcess.
			SpriteRoot[] vSprites = m_pReference.gameObject.GetComponentsInChildren<SpriteRoot>(true);
			SpriteText[] vSpriteText = m_pReference.gameObject.GetComponentsInChildren<SpriteText>(true);

			m_pListSprites.AddRange(vSprites);
			m_pListSprites.AddRange(vSpriteText);
		}
	}
	protected IEnumerator FadeIn()
	{
		yield return Manager.StartCoroutine(FadeProcess(0.6f, 0f, 1f));
	}

	protected IEnumerator FadeOut()
	{
		yield return Manager.StartCoroutine(FadeProcess(0.6f, 1f, 0f));
	}

	private IEnumerator FadeProcess(float fFadeDur, float fFrom, float fTo)
	{
		// An empty list means no sprite was given and the panel held none. The shadow then becomes
		// both the faded sprite and the reference that a fade out deactivates.
		if (m_pListSprites.Count <= 0)
		{
			SpriteRoot pSprite = GetShadow();
			m_pReference = pSprite.gameObject;
			m_pListSprites.Add(pSprite);
			pSprite.gameObject.SetActive(true);
		}

		if (m_eFadeType == FadeType.In)
		{
			// Every entry starts at alpha 0 before the tween, so nothing shows at full opacity
			// during the one-frame wait below.
			m_pReference.SetActive(true);
			foreach (IColorable pCol in m_pListSprites)
			{
				pCol.SetColorAlpha(0f);
			}
		}

		if (m_pListSprites.Count > 0)
		{
			yield return null;
			VelsaniaFade.DoAlpha(m_pListSprites.ToArray(), EZAnimation.ANIM_MODE.To, fFrom, fTo, EZAnimation.linear, fFadeDur, 0f);

			// Waiting the full duration makes deactivation and DoEndDelegate happen only after the
			// tween's time has passed.
			yield return new WaitForSeconds(fFadeDur);

			if (m_eFadeType == FadeType.Out && m_pReference != null)
			{
				m_pReference.gameObject.SetActive(false);
			}
		}
		else
		{
			Debug.LogError("Didn't found Fade image!!!");
		}

		DoEndDelegate();
	}

	protected SpriteRoot GetShadow()
	{
		if (m_pShadow != null)
		{
			return m_pShadow;
		}

		SpawnPool pPool = PoolManager.GetInstance().GetPool<SpawnPool>("ShadowPool");
		m_pShadow = pPool.Spawn<SpriteRoot>();
		
		if (m_pShadow != null)
		{
			m_pShadow.SetColor(Color.black);
			// Example: with the panel manager at z 0 and a camera far distance of 100, the local z
			// is -101. TransformPoint then converts it from the panel manager's space to world
			// space.
			float fBasePanelZ = UIPanelManager.instance.transform.position.z - (UIManager.instance.GetDefaultUICamera().camera.far + 1);
			Vector3 vBasePos = new Vector3(0f, 0f, fBasePanelZ);
			vBasePos = UIPanelManager.instance.transform.TransformPoint(vBasePos);
			
			m_pShadow.transform.position = vBasePos;
		}
		return m_pShadow;
	}

	#region ITutorialStep

	public MonoBehaviour Manager
	{
		get { return m_pManager; }
		set { m_pManager = value; }
	}

	public void StartStep(TutorialSettings pSetting)
	{
		pSetting.DoStartDelegate();
		MakeList();
		if (m_eFadeType == FadeType.In)
		{
			Manager.StartCoroutine(FadeIn());
		}
		else
		{
			Manager.StartCoroutine(FadeOut());
		}
	}

	public void SetManager(MonoBehaviour pManager)
	{
		m_pManager = pManager;
	}
	#endregion
}
