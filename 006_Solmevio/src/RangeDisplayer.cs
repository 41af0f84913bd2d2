/*
 * Draws temporary range markers on the battlefield in answer to game trigger events. Enable
 * creates the singleton's GameObject; Start registers handlers for skill use and preparation,
 * tower target changes and trap detection, and OnDestroy removes them. The handlers spawn pooled
 * UIRangeView circles or rectangles through ShowRadius and ShowRect, colored by team through
 * GetColor. Coroutines keep some markers on a unit until the skill or target state changes, and
 * m_dTargetUpdate is the shared state that allows one target-tracking coroutine per tower.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RangeDisplayer : SingletonComponent<RangeDisplayer>
{
    /// <summary>
    /// Added to marker positions by GetSpriteOffset except during tutorial fights.
    /// </summary>
    public static readonly Vector3 OFFSET = new Vector3(0.0f, 5.0f, 0.0f);
    public static readonly Vector3 OFFSET_AIR = new Vector3(0.0f, 0.0f, 0.0f);

    /// <summary>
    /// Creates the host object only when no instance exists, so repeated calls add nothing.
    /// </summary>
    public static void Enable() {
        if (RangeDisplayer.GetInstance() == null) {
            GameObject pInstance = new GameObject("RangeDisplayer");
            pInstance.AddComponent<RangeDisplayer>();
        }
    }

    public static void Disable() {
        if (RangeDisplayer.GetInstance() != null) {
            GameObject.Destroy(RangeDisplayer.GetInstance().gameObject);
        }
    }

    public static Vector3 GetSpriteOffset() {
        Vector3 vOffset;
        if (TutorialBattle.IsRunningOnFight()) {
            vOffset = Vector3.zero;
        } else {
            vOffset = OFFSET;
        }
        return vOffset;
    }

	/// <summary>
	/// Maps an attacker to its running _CheckTarget coroutine; a null value means the last one
	/// ended and a new one may start.
	/// </summary>
	protected readonly Dictionary<BaseUnity, Coroutine> m_dTargetUpdate = new Dictionary<BaseUnity,Coroutine>();
	
    protected void Start() {
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnSkillUsed, OnSkillUsed);
        // Preparation events go to the same handler, which tells them apart by event type.
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnSkillPrepared, OnSkillUsed);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnTowerChangeTarget, OnTowerChangeTarget);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnTrapDetectEnemy, OnTrapDetectEnemy);

        GameRestarter.AddDontDestroy(this.gameObject);
    }

	protected void OnDestroy() {
		RenrenorTriggerManager.RemoveEvent(this);
	}
	
	public UIRangeView ShowRadius(Vector3 vPosition, float fSize, Color? cColor = null, float fDuration = 1.0f) {
		UIRangeView pRangeView = null;
		
		// Returns null when the size is not positive, the pool is missing or spawning fails. With
		// fDuration of 0 or less, the caller must despawn the view itself, as _CheckTarget does.
		if (fSize > 0) {
			SpawnPool pPool = PoolManager.GetInstance().GetPool<SpawnPool>("TemporaryAreaViewPool");
			if (pPool != null) {
				pRangeView = pPool.Spawn<UIRangeView>();
				if (pRangeView != null) {
					pRangeView.GetTransform().position = vPosition;
					pRangeView.SetRadius(fSize);
					pRangeView.SetColorRGB(cColor ?? Color.white);
					
					if (fDuration > 0.0f) {
						pRangeView.Despawn(fDuration);
					}
				}
			}
		}
		
		return pRangeView;
	}
	
	public UIRangeView ShowRadius(Transform tParent, float fSize, Color? cColor = null, float fDuration = 1.0f) {
		UIRangeView pRangeView = null;
		
		if (tParent != null) {
			pRangeView = ShowRadius(tParent.position, fSize, cColor, fDuration);
			if (pRangeView != null) {
				// Parenting after placement keeps the marker on the parent as it moves.
				pRangeView.GetTransform().parent = tParent;
			}
		}
		
		return pRangeView;
	}
	
	public void ShowRect(Vector3 vPosition, Vector3 vSize, Vector3? vCenter = null, Vector3? vRotation = null, Color? cColor = null, float fDuration = 1.0f) {
		if (vSize.x > 0f && vSize.y > 0f) {
			SpawnPool pPool = PoolManager.GetInstance().GetPool<SpawnPool>("TemporarySquareViewPool");
			if (pPool != null) {
				UIRangeView pRangeView = pPool.Spawn<UIRangeView>();
				if (pRangeView != null) {
					pRangeView.GetTransform().position = vPosition;
					pRangeView.SetSize(vSize);
					pRangeView.SetCenter(vCenter ?? Vector3.zero);
					pRangeView.GetTransform().eulerAngles = vRotation ?? Vector3.zero;
					pRangeView.SetColorRGB(cColor ?? Color.white);
					
					if (fDuration > 0.0f) {
						pRangeView.Despawn(fDuration);
					}
				}
			}
		}
	}
	
	protected void OnSkillUsed(RenrenorTriggerEvent pEvent) {
		BaseSkill pSkill = pEvent.GetParam<BaseSkill>(0);
		if (pSkill != null) {
			// Passive skills never draw. Blast wave and exploding shield start their coroutines on
			// both used and prepared events, and grenade starts only on prepared. Dash draws
			// nothing, and any other skill gets a 1-second circle at its owner.
			if (pSkill.GetUseMode() != SkillUseMode.Passive) {
				if (pSkill is SkillBlastWave) {
					SkillBlastWave pSkillBlastWave = (SkillBlastWave) pSkill;
					StartCoroutine(ShowBlastWave(pSkillBlastWave));
				} else if (pSkill is SkillGrenade) {
					if (pEvent.GetEventType () == RenrenorTriggerManager.EVENT.OnSkillPrepared) {
						StartCoroutine(ShowSkillGrenade((SkillGrenade) pSkill));
					}
				} else if (pSkill is SkillExplodingShield) {
					StartCoroutine(ShowSkillExplodingShield((SkillExplodingShield) pSkill));
				} else if (pSkill is SkillDash) {
				} else {
					float fRange = pSkill.GetSkillRange();
					Vector3 vPosition = pSkill.GetOwnerTransform().position; 
					vPosition += GetSpriteOffset();

					Color cColor = GetColor (pSkill);
				
					ShowRadius(vPosition, fRange, cColor, 1.0f);
				}
			}
		}
	}
    
	protected void OnTowerChangeTarget(RenrenorTriggerEvent pEvent) {
		BaseUnity pTowerAttacker = pEvent.GetParam<BaseUnity>(0);
        BaseUnity pTarget = null;
        if(pEvent.HasParam<BaseUnity>(1))
        { 
            pTarget = pEvent.GetParam<BaseUnity>(1);
        }

        if (pTowerAttacker != null && pTarget != null && pTowerAttacker.IsAlive()) {
			bool bShow = false;
			BaseUnity pCurrentTarget = pTowerAttacker.GetTarget();
			
			// Only a switch to a hero that is not already the tower's target draws a marker. The
			// alert sound plays even when StartCheckTarget finds a coroutine already running.
			if (pTarget is BaseHero && pTarget != pCurrentTarget) {
				bShow = true;
			}
			
			if (bShow) {
				StartCheckTarget(pTowerAttacker, pTarget);
				VelsaniaAudioList.GetInstance().Play("TargetAlert");
			}
		}
	}
	
	protected void OnTrapDetectEnemy(RenrenorTriggerEvent pEvent) {
		BaseTrap pTrap = pEvent.GetParam<BaseTrap>(0);
		if (pTrap != null) {
			Vector3 vPosition = pTrap.GetTransform().position;
			float fRange = pTrap.GetEffectRange();
			
			Color cColor = GetColor(pTrap);

            // The circle lasts until the trap wakes plus half a second, e.g. a 1.5 s wait shows it
            // for 2 s.
            float fDuration = pTrap.GetWakeupWaitTime() + 0.5f;

            if (pTrap.GetBuildingType() == BUILDING_TYPE.AirTrap) {
                vPosition += OFFSET_AIR;
            }
			
			ShowRadius(vPosition, fRange, cColor, fDuration);
		}
	}
	
	protected IEnumerator ShowBlastWave(SkillBlastWave pSkillBlastWave) {
		// Range and transform are read three physics steps after the event.
		yield return new WaitForFixedUpdate();
		yield return new WaitForFixedUpdate();
		yield return new WaitForFixedUpdate();
		
		Color cColor = GetColor(pSkillBlastWave);
		
		float fFactor = pSkillBlastWave.CalculateFactor();
		float fWidth = pSkillBlastWave.GetBaseWidth() * fFactor;
		float fDepth = pSkillBlastWave.GetBaseDepth() * fFactor;
		
		Transform tTransform = pSkillBlastWave.GetTransform();
		Vector3 vPosition = tTransform.position + GetSpriteOffset();
		
		Vector3 vCenter = Vector3.zero;
		// Centering at half the depth makes the rectangle start at the caster and extend forward;
		// e.g. base 2 x 4 with factor 1.5 gives 3 x 6 with center z 3.
		vCenter.z = fDepth * 0.5f;
		
		// The two-argument constructor leaves z at 0, so the depth goes into y for ShowRect's size
		// check.
		Vector3 vSize = new Vector3(fWidth, fDepth);
		Vector3 vRotation = tTransform.eulerAngles;
		
		ShowRect(vPosition, vSize, vCenter, vRotation, cColor, 1.5f);
	}
	
	protected IEnumerator ShowSkillGrenade(SkillGrenade pSkillGrenade) {
		BaseHero pCaster = pSkillGrenade.GetHero();
		BaseUnity pTarget = pSkillGrenade.GetHero().GetTarget();
		
        float fRange = pSkillGrenade.GetSkillRange();
		
		Color cColor = GetColor(pSkillGrenade);

        if (pTarget != null) {
            UIRangeView pRangeView = ShowRadius(pTarget.GetTransform(), fRange, cColor, 1.5f);
            // The local offset replaces the parent position set by ShowRadius, keeping the circle
            // at GetSpriteOffset above the target.
            pRangeView.GetTransform().localPosition = GetSpriteOffset();

            // Follows the target until the bomb exists or the caster dies; if the target dies
            // first, the circle is detached and left to its 1.5 s despawn.
            while (pSkillGrenade.GetBomb() == null && pCaster.IsAlive()) {
                if (pTarget.IsAlive() == false) {
                    pRangeView.transform.parent = null;
                    yield break;
                }

                yield return null;
            }

            // With a live caster, the circle stays where the target was for the rest of its 1.5 s;
            // otherwise it is removed after 0.2 s.
            if (pCaster.IsAlive()) {
                pRangeView.transform.parent = null;
            } else {
                pRangeView.Despawn(0.2f);
            }
        }
	}
	
	protected IEnumerator ShowSkillExplodingShield(SkillExplodingShield pSkillExplodingShield) {
		if (pSkillExplodingShield.GetDamage() <= 0f) {
			yield break;
		}

		Color cColor = GetColor(pSkillExplodingShield);
		float fHealth = pSkillExplodingShield.GetHealthBarMaximum() * 0.25f;
		float fDuration = 1.0f;
		float fMaxDuration = pSkillExplodingShield.GetDuration();
		
		bool bMayShow = false;
		// Waits frame by frame until the shield explodes, less than 1 s of its duration remains,
		// or its health falls below a quarter of the bar maximum, e.g. below 50 for a maximum of
		// 200.
		while (!bMayShow) {
			yield return null;
			
			if (pSkillExplodingShield == null) {
				yield break;
			}
			
			if (!bMayShow && pSkillExplodingShield.IsShieldExploded()) {
				bMayShow = true;
			}
			
			if (!bMayShow) {
				float fRemainingDuration = fMaxDuration - pSkillExplodingShield.GetEnabledTime();
				if (fRemainingDuration < fDuration) {
					bMayShow = true;
				}
			}
			
			if (!bMayShow) {
				float fCurrentHealth = pSkillExplodingShield.GetHealthBarValue();
				if (fCurrentHealth < fHealth) {
					bMayShow = true;
				}
			}
		}

		Transform tParent = pSkillExplodingShield.GetOwner().GetTransform();
		float fRadius = pSkillExplodingShield.GetSkillRange();
		UIRangeView pSkillRangeView = ShowRadius(tParent, fRadius, cColor, 0.0f);

		if (pSkillRangeView != null) {
			pSkillRangeView.GetTransform().localPosition = GetSpriteOffset();

			while (!pSkillExplodingShield.IsShieldExploded()) {
				yield return null;
				if (pSkillExplodingShield == null) {
					yield break;
				}
			}

			pSkillRangeView.GetTransform().parent = null;
			pSkillRangeView.Despawn(1.0f);
		}
	}
	
	protected void StartCheckTarget(BaseUnity pAttacker, BaseUnity pTargetNew) {
		Coroutine pCorutine;
		
		// One tracking coroutine per attacker; later calls while it runs are ignored.
		if (m_dTargetUpdate.TryGetValue(pAttacker, out pCorutine) && pCorutine != null) {
			return;
		}

		pCorutine = StartCoroutine(_CheckTarget(pAttacker, pTargetNew));
		m_dTargetUpdate[pAttacker] = pCorutine;
	}
	
	protected IEnumerator _CheckTarget(BaseUnity pAttacker, BaseUnity pTargetNew) {
		float fRange = pAttacker.GetAttackRange();
		
		Color cColor = GetColor(pAttacker);
		
		Vector3 vPos = pAttacker.GetTransform().position;
		if (pTargetNew != null && pTargetNew.IsFlying()) {
			vPos += OFFSET_AIR;
		}
		
		// Range is scaled by the tower's x scale, e.g. range 10 at scale 1.2 draws 12.
		float fScale = pAttacker.GetTransform().lossyScale.x;
		fRange *= fScale;
		
		UIRangeView pRangeView = ShowRadius(vPos, fRange, cColor, 0.0f);
		
		if (pRangeView == null) {
			yield break;
		}

		while (true) {
			// Polled every 0.25 s; the circle stays while the attacker lives and keeps the same
			// target.
			yield return new WaitForSeconds(0.25f);

			if (pAttacker == null || pAttacker.IsAlive() == false) {
				break;
			}

			if (pAttacker.GetTarget() != pTargetNew) {
				break;
			}
		}

		// Clearing the entry lets the next target change start a new coroutine.
		m_dTargetUpdate[pAttacker] = null;
		pRangeView.Despawn();
	}
	
	public static Color GetColor(TeamType eTeam) {
		Color cColor;
		
		SpriteStyle pStyle = SpriteStyleManager.GetInstance().GetStyle("GroundMarker");
		// TEAM_1 takes the first color of the GroundMarker style and other teams the second, with
		// fixed hex colors when the style is missing.
		if (eTeam == TeamType.TEAM_1) {
			if (pStyle != null) {
				cColor = pStyle.GetColor(0);
			} else {
				cColor = new RenrenorColor("#FFFF66");
			}
		} else {
			if (pStyle != null) {
				cColor = pStyle.GetColor(1);
			} else {
				cColor = new RenrenorColor("#FF3300");
			}
		}
		
		return cColor;
	}
	
	/// <summary>
	/// The unit and skill overloads resolve to the team color through the owner, and give white for
	/// null.
	/// </summary>
	public static Color GetColor(BaseUnity pUnity) {
		Color cColor;
		
		if (pUnity != null) {
			cColor = GetColor(pUnity.GetUnityTeam());
		} else {
			cColor = Color.white;
		}
		
		return cColor;
	}
	
	public static Color GetColor(BaseSkill pSkill) {
		Color cColor;
		
		if (pSkill != null) {
			cColor = GetColor(pSkill.GetOwner());
		} else {
			cColor = Color.white;
		}
		
		return cColor;
	}
}
