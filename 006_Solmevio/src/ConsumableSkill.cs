/*
 * Lets skills owned by enemies fire on their own. Update runs the check only when the skill is not
 * a tutorial skill, the owner is not the player's unit and no replay is playing. At most once
 * every 1.5 seconds it looks at whether the enemy is attacking, moving or idle and whether the
 * skill can be used, then calls OnCheckDefenderSkill. Subclasses override that method to decide
 * whether to call Use, and they must call the base version because it restarts the 1.5-second
 * timer.
 */
using UnityEngine;

public class ConsumableSkill : BaseSkill
{
	private float m_LastDefenderCheck = 0f;

	protected override void Update ()
	{
		if ((!m_bTutorialSkill) && (GetOwner() != null) && (!GetOwner().IsPlayersUnit()) && (!ReplaySystem.Instance.IsPlaying)) {

			BaseEnemy enemy = (BaseEnemy)GetOwner();

			if (enemy != null) {
				// Seconds since the last defender check. m_LastDefenderCheck starts at 0, so the
				// first check can run once Time.time passes 1.5. The timer restarts only inside
				// OnCheckDefenderSkill, so while the skill is unusable this test passes on every
				// frame.
				float time = Time.time - m_LastDefenderCheck;

				if (time > 1.500f) {
					FSM_ACTION_TYPE pActionType = enemy.GetCurrentAction();

					bool bUseSkill =
						(pActionType == FSM_ACTION_TYPE.ATTACK) ||
						(pActionType == FSM_ACTION_TYPE.GOTO) ||
						(pActionType == FSM_ACTION_TYPE.DONOTHING);
					if (bUseSkill && CanBeUsed ()) {
						OnCheckDefenderSkill ();
					}
				}
			} else {
				Debug.LogWarning ("Is not Enemy here!!!", GetOwner ().gameObject);
			}
		}
		base.Update ();
	}

	protected virtual void OnCheckDefenderSkill ()
	{
		m_LastDefenderCheck = Time.time;
	}

	#region implementation of parent

	public override SkillType GetSkillType ()
	{
		return SkillType.NOT_DEFINED;
	}

	public override bool CanBeUsed ()
	{
		bool bCanBeUsed = false;

		// The skill is usable only when all of these hold: the base check passes, the owner is not
		// stunned, the hero's current FSM action is neither a skill action nor a hit effect, the
		// hero may use specials and the owner is rendered visible.
		if (base.CanBeUsed () && (!GetOwner ().IsStunned ())) {
			// Check if player is Not busy!!!
			if ((GetHero ().FsmAction is FSM_SkillAction)
			|| (GetHero ().FsmAction is FSM_HitEffect)) {
				// Player is busy!!! Let him finish his current task!!!
			} else {
				//Consider Cannot Use Special and invisible when using invisible!
				if (GetHero ().GetCanUseSpecial () && GetOwner ().IsUnityRenderVisible ()) {
					bCanBeUsed = true;
				}
			}
		}
		return bCanBeUsed;
	}
	#endregion
	/// <summary>
	/// Needs at least one target. It then returns true if the owner's health fraction is below
	/// fHealthBelow, or if there are more than iEnemyAround targets; for example, iEnemyAround 2
	/// needs 3 targets.
	/// </summary>
	protected bool HasEnemyAroundOrHpBelow (int iEnemyAround, float fHealthBelow = 0.0f, bool bIncludeAir = false)
	{
		bool bHas = false;
		System.Collections.Generic.List<BaseUnity> pTargets;
		if (bIncludeAir) {
			// With bIncludeAir, targets come from an overlap query around the hero, using
			// m_fSkillRange on the enemy layer, instead of from GetEnemiesAround.
			pTargets = IAHelper.OverlapUnities (GetHero ().GetPosition (), m_fSkillRange, GetHero ().GetEnemyLayer (), TeamType.NONE);

		} else {
			pTargets = GetEnemiesAround ();
		}
		if (pTargets.Count >= 1) {
			if (GetOwner ().GetHealthPercentage () < fHealthBelow) {
				bHas = true;
			}
			if (pTargets.Count > iEnemyAround) {
				bHas = true;
			}
		}
		return bHas;
	}
}
