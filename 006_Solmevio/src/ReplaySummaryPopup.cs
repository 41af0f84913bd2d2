/*
 * Replay summary popup that shows both sides' heroes and the armies they used, with buttons to
 * return home or watch the replay again. Awake caches every AnimatePositionData in its children,
 * inactive ones included. DoShowAnimation starts all of them in a coroutine, waits until each
 * reports finished, and only then calls OnShow. Callers fill the hero icons and army lists from
 * the current recording through the two UpdateUsed methods.
 */
using System.Collections;
using UnityEngine;

public class ReplaySummaryPopup : DorvenexPopupBase
{
	[SerializeField]
	protected BattleHeroButtonItemData m_pAttackerHeroIcon;

	[SerializeField]
	protected BattleHeroButtonItemData m_pDefenderHeroIcon;

	[SerializeField]
	protected ReplayEnemyInfoController m_pEnemyInfo;

	[SerializeField]
	protected ReplayPlayerInfoController m_pPlayerInfo;

	[SerializeField]
	protected WelcomeScreenArmyScrollList m_pUsedArmyDisplay;

	[SerializeField]
	protected WelcomeScreenArmyScrollList m_pUsedDefendersDisplay;

	protected AnimatePositionData[] m_vAnimations;

	protected override void Awake()
	{
		base.Awake();
		this.m_vAnimations = base.GetComponentsInChildren<AnimatePositionData>(true);
	}

	protected override void DoShowAnimation()
	{
		base.ClearAnimator();
		base.StartCoroutine(this._DoShowAnimation());
	}

	protected IEnumerator _DoShowAnimation()
	{
		AnimatePositionData[] vAnimations = this.m_vAnimations;
		foreach (AnimatePositionData pAnimation in vAnimations)
		{
			if (pAnimation != null)
			{
				pAnimation.Do(null, false);
			}
		}
		yield return null;
		// Polling begins only after one frame plus 0.2 s, so the popup never completes showing
		// sooner than that, even if every animation ends earlier.
		yield return new WaitForSeconds(0.2f);
		bool bAllFinished;
		do
		{
			yield return null;
			bAllFinished = true;
			foreach (AnimatePositionData pAnimation in vAnimations)
			{
				// Null entries count as finished; one animation that never reports finished keeps
				// the loop waiting and OnShow is never reached.
				if (pAnimation != null && !pAnimation.IsFinished())
				{
					bAllFinished = false;
					break;
				}
			}
		}
		while (!bAllFinished);
		this.OnShow(null);
		yield break;
	}

	public void UpdateUsedArmyList(ArmyData pData)
	{
		ReplayRecording recordingData = ReplaySystem.Instance.ReplayPlayer.GetRecordingData();
		this.m_pAttackerHeroIcon.SetHero(recordingData.m_pSpawnHeroInfo.GetHeroType(), recordingData.m_pSpawnHeroInfo.GetCurrentSkin());
		this.m_pUsedArmyDisplay.UpdateInfo(pData);
	}

	public void UpdateUsedDefendersList(ArmyData pData)
	{
		ReplayRecording recordingData = ReplaySystem.Instance.ReplayPlayer.GetRecordingData();
		HeroType hero = HeroType.NOT_DEFINED;
		AvailableSkin skin = AvailableSkin.Default;
		// No recorded defending hero shows NOT_DEFINED with the default skin.
		if (recordingData.m_pSpawnDefensorHeroInfo != null)
		{
			hero = recordingData.m_pSpawnDefensorHeroInfo.GetHeroType();
			skin = recordingData.m_pSpawnDefensorHeroInfo.GetCurrentSkin();
		}
		this.m_pDefenderHeroIcon.SetHero(hero, skin);
		this.m_pUsedDefendersDisplay.UpdateInfo(pData);
	}

	protected void OnClickBackToBase()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
		GameModeChanger.GetInstance().LoadMyBase();
		// The finished flag is cleared after the base load is requested, matching the repeat path
		// below.
		ReplaySystem.Instance.ReplayPlayer.IsFinished = false;
	}

	protected void OnClickRepeat()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
		// Replay mode is flagged before mission 0 loads, so the load runs as a replay.
		GameModeChanger.SetIsReplay(true);
		GameModeChanger.GetInstance().LoadMission(0);
		ReplaySystem.Instance.ReplayPlayer.IsFinished = false;
	}
}
