/*
 * Looping highlight effect placed around a hero. Start collects every IColorable in the children,
 * inactive ones included. SetBoosted either shows the object at a per-hero offset and starts three
 * endless coroutines for alpha, rotation and scale, or stops them and hides the object at once or
 * by fading. Every loop duration is divided by m_fTimeScale, so a value of 2 plays all loops twice
 * as fast. m_fViewScale acts here only as a switch: at 0 the offset is zero and the scale is one
 * for every hero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FindMatchBoostedEffect : MonoBehaviour
{
	[SerializeField]
	protected float m_fViewScale = 1f;

	[SerializeField]
	protected float m_fTimeScale = 1f;

	/// <summary>
	/// Filled in Start; it can still be null when SetBoosted or the alpha loop first run, which is
	/// why those paths check or wait for it.
	/// </summary>
	protected IColorable[] m_vImgHeroBoosted;

	protected HeroType m_eHeroType;

	public FindMatchBoostedEffect()
	{
	}

	protected void Start()
	{
		Component[] vComponents = base.gameObject.GetComponentsInChildren(typeof(IColorable), true);
		this.m_vImgHeroBoosted = new IColorable[vComponents.Length];
		for (int i = 0; i < vComponents.Length; i++)
		{
			this.m_vImgHeroBoosted[i] = (IColorable)vComponents[i];
		}
	}

	public void SetBoosted(HeroType eHero, bool bVisible, bool bAnim = false)
	{
		this.m_eHeroType = eHero;
		if (!bVisible)
		{
			// Stopping by string name works only because the coroutines are started with the same
			// names below.
			base.StopCoroutine("_BoostAnimationLoopAlpha");
			base.StopCoroutine("_BoostAnimationLoopRotation");
			base.StopCoroutine("_BoostAnimationLoopSizeScale");
			// Pending tweens on both the images and the object are cancelled so none keeps running
			// against the hide or fade.
			EZAnimator.instance.Cancel(this.m_vImgHeroBoosted);
			EZAnimator.instance.Cancel(base.gameObject);
			// Without bAnim the object is deactivated at once; with it, the object stays active
			// and its images fade to alpha 0 over 0.3 s.
			if (!bAnim)
			{
				base.gameObject.SetActive(false);
			}
			else if (this.m_vImgHeroBoosted != null)
			{
				VelsaniaFade.DoAlpha(this.m_vImgHeroBoosted, EZAnimation.ANIM_MODE.To, 0f, EZAnimation.linear, 0.3f, 0f, null, null);
			}
		}
		else
		{
			base.gameObject.SetActive(true);
			base.transform.localPosition = this.GetBoostViewOffset(this.GetHeroType());
			// The three coroutines start through Scheduler.Execute, after the object has been
			// activated and positioned above.
			Scheduler.Execute(delegate
			{
				base.StartCoroutine("_BoostAnimationLoopAlpha");
				base.StartCoroutine("_BoostAnimationLoopRotation");
				base.StartCoroutine("_BoostAnimationLoopSizeScale");
			}, null);
		}
	}

	/// <summary>
	/// Reuses the last hero type and never fades when hiding.
	/// </summary>
	public void SetBoosted(bool bVisible)
	{
		this.SetBoosted(this.m_eHeroType, bVisible, false);
	}

	public HeroType GetHeroType()
	{
		return this.m_eHeroType;
	}

	protected IEnumerator _BoostAnimationLoopAlpha()
	{
		// Waits frame by frame until Start has filled the image array.
		while (this.m_vImgHeroBoosted == null)
		{
			yield return null;
		}
		for (int i = 0; i < this.m_vImgHeroBoosted.Length; i++)
		{
			if (this.m_vImgHeroBoosted[i] != null)
			{
				this.m_vImgHeroBoosted[i].SetColorAlpha(0f);
			}
		}
		// Each cycle fades to alpha 1 over 7 s, then down to 0.8 over 3 s; at m_fTimeScale 2 these
		// become 3.5 s and 1.5 s.
		while (true)
		{
			float fDuration = 7f;
			fDuration = fDuration / this.m_fTimeScale;
			VelsaniaFade.DoAlpha(this.m_vImgHeroBoosted, EZAnimation.ANIM_MODE.To, 1f, EZAnimation.linear, fDuration, 0f, null, null);
			yield return new WaitForSeconds(fDuration);
			fDuration = 3f;
			fDuration = fDuration / this.m_fTimeScale;
			VelsaniaFade.DoAlpha(this.m_vImgHeroBoosted, EZAnimation.ANIM_MODE.To, 0.8f, EZAnimation.linear, fDuration, 0f, null, null);
			yield return new WaitForSeconds(fDuration);
		}
	}

	protected IEnumerator _BoostAnimationLoopRotation()
	{
		// Each cycle runs two FromTo rotations to -15 degrees on z, each lasting 15 s; the first
		// waits 2 s and the second 5 s, all divided by m_fTimeScale.
		Vector3 vTargetAngles = new Vector3(0f, 0f, -15f);
		float fDuration;
		float fDelay;
		base.transform.localEulerAngles = Vector3.zero;
		while (true)
		{
			fDuration = 15f;
			fDelay = 2f;
			fDuration = fDuration / this.m_fTimeScale;
			fDelay = fDelay / this.m_fTimeScale;
			AnimateRotationEuler.Do(base.transform.gameObject, EZAnimation.ANIM_MODE.FromTo, vTargetAngles, EZAnimation.sinusOut, fDuration, fDelay, null, null);
			yield return new WaitForSeconds(fDuration + fDelay);
			fDelay = 5f;
			fDelay = fDelay / this.m_fTimeScale;
			AnimateRotationEuler.Do(base.transform.gameObject, EZAnimation.ANIM_MODE.FromTo, vTargetAngles, EZAnimation.sinusOut, fDuration, fDelay, null, null);
			yield return new WaitForSeconds(fDuration + fDelay);
		}
	}

	protected IEnumerator _BoostAnimationLoopSizeScale()
	{
		Vector3 boostViewScale = this.GetBoostViewScale(this.GetHeroType());
		// Starts at 0.4 of normal size, then alternates between the hero's view scale over 3 s and
		// 90% of it over 2 s.
		base.transform.localScale = Vector3.one * 0.4f;
		while (true)
		{
			float fDuration = 3f;
			Vector3 vTargetScale = boostViewScale;
			fDuration = fDuration / this.m_fTimeScale;
			AnimateScale.Do(base.gameObject, EZAnimation.ANIM_MODE.To, vTargetScale, EZAnimation.linear, fDuration, 0f, null, null);
			yield return new WaitForSeconds(fDuration);
			fDuration = 2f;
			vTargetScale = boostViewScale * 0.9f;
			fDuration = fDuration / this.m_fTimeScale;
			AnimateScale.Do(base.gameObject, EZAnimation.ANIM_MODE.To, vTargetScale, EZAnimation.linear, fDuration, 0f, null, null);
			yield return new WaitForSeconds(fDuration);
		}
	}

	protected Vector3 GetBoostViewScale(HeroType eHero)
	{
		if (this.m_fViewScale == 0f)
		{
			return Vector3.one;
		}
		// Only HERO_CHARGER is enlarged, to 1.3 on every axis.
		if (eHero != HeroType.HERO_CHARGER)
		{
			return Vector3.one;
		}
		return Vector3.one * 1.3f;
	}

	protected virtual Vector3 GetBoostViewOffset(HeroType eHero)
	{
		if (this.m_fViewScale == 0f)
		{
			return Vector3.zero;
		}
		// Heroes not listed here fall through to a zero offset.
		switch (eHero)
		{
			case HeroType.HERO_MAXIMUS:
			{
				return new Vector3(0f, 20f, 0f);
			}
			case HeroType.HERO_IRONLADY:
			{
				return new Vector3(12f, -17f, 0f);
			}
			case HeroType.HERO_TESLA:
			{
				return new Vector3(0f, -5f, 0f);
			}
			case HeroType.HERO_CHARGER:
			{
				return new Vector3(0f, 20f, 0f);
			}
			case HeroType.HERO_STICKS:
			{
				return new Vector3(0f, 10f, 0f);
			}
		}
		return Vector3.zero;
	}
}
