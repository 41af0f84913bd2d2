/*
 * Drives the daily-quest character's clips through the legacy Animation component. Play first
 * forwards to the base class, then starts a clip for Collect, IdleRandom, Open or Close. PlayIdle
 * uses the looking-around clip. Once SetEnabled(true) is called, Update waits for the current clip
 * to end and then plays Idle, or IdleRandom when the random-idle timer fires. This mixes a random
 * talking clip into the idle loop at the interval set by m_fIdleRandom.
 */
using UnityEngine;
using System;

public class BuildingModelDailyQuest : BuildingModelAnimated
{
	protected Animation m_pAnimation = null;
	protected VelsaniaRandom<string> m_pRandomIdle = null;
	[SerializeField][Tooltip("every this amount of seconds, plays a random animation during Idle")]
	protected float m_fIdleRandom = 7.0f;
	protected VelsaniaTimingChecker m_pTimerRandomIdle = null;
	protected bool m_bEnabled = false;

	public override void Start()
	{
		base.Start();
		// The timer and the random clip picker exist only after Start. Update's first branch uses
		// the timer without a null check, so Start must have run before SetEnabled(true) takes
		// effect.
		m_pTimerRandomIdle = new VelsaniaTimingChecker(10);
		m_pTimerRandomIdle.SetDelayRate(m_fIdleRandom);
		m_pRandomIdle = new VelsaniaRandom<string>(new string[]{"DailyQuests_Talking1", "DailyQuests_Talking2"});
	}
	
	protected void Update()
	{
		if (!m_bEnabled)
			return;

		if (GetAnimation() != null && !GetAnimation().isPlaying)
		{
			// When returning from any animation other than Idle, the timer's delay is reloaded
			// from m_fIdleRandom and UpdateTimer is called before Idle is played again.
			if (m_sPlayingAnimation != "Idle")
			{
				m_pTimerRandomIdle.SetDelayRate(m_fIdleRandom);
				m_pTimerRandomIdle.UpdateTimer();
				Play("Idle");
			}
			else if (m_pTimerRandomIdle != null && m_pTimerRandomIdle.MayEndFrame())
				Play("IdleRandom");
			else
				Play("Idle");
		}
	}

	public override void Play(string sAnim,  bool bStop = false)
	{
		// base.Play runs first, and the switch then adds clip playback. Idle and unknown names add
		// nothing here.
		base.Play(sAnim, bStop);
		switch (sAnim)
		{
		case "Idle": 
			break;
		case "Collect":
			PlayCollect();
			break;
		case "IdleRandom":
			PlayIdleRandom();
			break;
		case "Open":
			PlayOpen();
			break;
		case "Close":
			PlayClose();
			break;
		default: 
			break;
		}
	}

	protected override void PlayIdle()
	{
		base.PlayIdle();

		if (GetAnimation() != null)
			GetAnimation().Play("DailyQuests_LookingAround");
	}

	public override void Stop()
	{
		base.Stop();
		if (GetAnimation() != null)
			GetAnimation().Stop();
	}

	protected Animation GetAnimation()
	{
		if (m_pAnimation == null)
			m_pAnimation = this.gameObject.GetComponent<Animation>();
		return m_pAnimation;
	}

	protected void PlayAnimation(string sName)
	{
		if (GetAnimation() != null)
			GetAnimation().Play(sName);
	}
	
	protected void PlayCollect()
	{
		PlayAnimation("DailyQuests_Praying");
		VelsaniaAudioList.GetInstance().Play("DailyQuests_Congratulation");
	}

	protected void PlayIdleRandom()
	{
		PlayAnimation(m_pRandomIdle.Next());
		// The rambling sound plays only when Random.value is above 0.5, so roughly half the time.
		if (UnityEngine.Random.value > 0.5f)
			VelsaniaAudioList.GetInstance().Play("DailyQuests_Rambling");
	}

	protected void PlayOpen()
	{
		PlayAnimation("DailyQuests_Opening");
	}

	protected void PlayClose()
	{
		PlayAnimation("DailyQuests_Leaving");
	}

	public void SetEnabled(bool bEnabled)
	{
		m_bEnabled = bEnabled;
	}
}
