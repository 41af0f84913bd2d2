/*
 * Defines the power-up effects as IEffect classes whose ApplyEffect runs against the unit that
 * collected a drop: an area heal of same-team units, a resource bonus with floating text, a timed
 * buff handed to a helper object, or player units spawned over time by a coroutine. Parameters
 * arrive only through the constructors; the shared helpers show a white floating label and, for
 * debugging, tick an action once per second.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace PowerUpDrop {
    public static class Effects {
        public const float ANIM_FLOAT_TEXT_DURATION = 4f;
        private static readonly string EFFECT_DEBUG_MSG = "Effect: {0} on {1}";

        /// <summary>
        /// Calls action once per second for duration ticks and then again for duration / 2 ticks;
        /// with duration 20 that is 20 calls followed by 10, about 30 seconds in all.
        /// </summary>
        private static IEnumerator Observer(System.Action action, float duration) {
            float time = 0;
            while (time < duration) {
                action();
                time++;
                yield return new WaitForSeconds(1);
            }
            time = 0;
            while (time < duration / 2) {
                action();
                time++;
                yield return new WaitForSeconds(1);
            }
        }

        /// <summary>
        /// Spawns white floating text on tTarget lasting ANIM_FLOAT_TEXT_DURATION; a null vOffset
        /// is passed through unchanged.
        /// </summary>
        public static void ShowEffectFeedbackText(Transform tTarget, string sText, Nullable<Vector3> vOffset = null) {
            Color fColor = Color.white;

            GameTextInfo.Spawn(tTarget, sText, fDuration: ANIM_FLOAT_TEXT_DURATION, cColor: fColor, vOffset: vOffset);
        }

        public class Health : IEffect {
            int m_Id;
            float m_HealthRegeneration; // % do MaxHealth do personagem
            float m_EffectRadius;
            int m_AllyMask;

            public Health(float healthRegeneration, float effectRadius, int Id) {
                m_HealthRegeneration = healthRegeneration;
                m_EffectRadius = effectRadius;
                m_AllyMask = 1 << LayerMask.NameToLayer("Team1");
                m_Id = Id;
            }

            public int Id {
                get {
                    return m_Id;
                }
            }

            /// <summary>
            /// Heals every ally inside the sphere, not just the collector, and the collector itself
            /// is included when it sits on the Team1 layer.
            /// </summary>
            public void ApplyEffect(BaseUnity baseUnity) {
                // Feedback text
                ShowEffectFeedbackText(baseUnity.GetTransform(), Lokaki.GetText(1397), baseUnity.GetHeightAsVector3());

                // Cura as unidades em area
                Collider[] cols = Physics.OverlapSphere(baseUnity.gameObject.transform.position, m_EffectRadius * 2.5f, m_AllyMask);
                // Colliders come only from the Team1 layer within m_EffectRadius * 2.5 (a radius
                // of 5 searches 12.5 units); each one still needs a BaseUnity component and the
                // collector's team to be healed.
                for(int i = 0; i < cols.Length; i++) {
                    BaseUnity bu = cols[i].GetComponent<BaseUnity>();
                    if(bu != null && bu.GetUnityTeam() == baseUnity.GetUnityTeam()) {
                        // The heal is a fraction of each target's own maximum, so 0.1 on a unit
                        // with 500 max health heals 50; the collector is passed as the second
                        // argument.
                        bu.Heal(bu.GetMaxHealth() * m_HealthRegeneration, baseUnity);
                        HealFX(bu);
                    }
                }
            }

            /// <summary>
            /// Attaches one pooled heal particle to the target at its origin; if the pool or the
            /// spawned particle is missing, nothing is shown.
            /// </summary>
            private void HealFX(BaseUnity target) {
                SpawnPool HealPool = GetPoolFx();
                if(HealPool != null) {
                    ParticlePoolObject HealParticle = HealPool.Spawn<ParticlePoolObject>();
                    if(HealParticle != null) {
                        HealParticle.GetTransform().parent = target.gameObject.transform;
                        HealParticle.GetTransform().localPosition = Vector3.zero;
                    }
                }
            }

            /// <summary>
            /// Finds the heal pool by name, creating and starting it from the particles prefab on
            /// first use; returns null when neither the pool nor the prefab exists.
            /// </summary>
            private static SpawnPool GetPoolFx() {
                string FX_Name = "FX_Powerup_Heal";
                string szPoolName = FX_Name + "Pool";
                SpawnPool pool = PoolManager.GetInstance().GetPool<SpawnPool>(szPoolName);
                if(pool == null) {
                    GameObject prefabFX = ResourceDefs.GetParticlesPrefab(FX_Name);
                    if(prefabFX != null) {
                        pool = SpawnPool.Create(prefabFX, szPoolName, true, 5, 15);
                        pool.Start();
                    }
                }
                return pool;
            }

            /// <summary>
            /// Calls to this method are removed unless DEBUG_HEALTH_ON is defined; it runs Observer
            /// with an empty action for 20 ticks through CoroutineManager.
            /// </summary>
            [System.Diagnostics.ConditionalAttribute("DEBUG_HEALTH_ON")]
            void PrintSkillDetail(BaseUnity baseUnity) {
                CoroutineManager.StartNotManageCoroutine(Observer(() => { }, 20));
            }
        }

        public class ThoriumBonus : IEffect {
            int m_Id;
            int m_ValueBonus;

            public ThoriumBonus(int valueBonus, int Id) {
                m_ValueBonus = valueBonus;
                m_Id = Id;
            }

            public int Id {
                get {
                    return m_Id;
                }
            }

            /// <summary>
            /// Adds m_ValueBonus thorium to the player's data first, then shows the floating amount
            /// and the resource effect at the collecting unit.
            /// </summary>
            public void ApplyEffect(BaseUnity baseUnity) {
                Player.GetInstance().GetData().AddThorium(m_ValueBonus);
                RESOURCE_TYPE type = RESOURCE_TYPE.Thorium;
                DorvenexUtility.ShowResourceFloatingText(baseUnity.GetTransform().position, m_ValueBonus, type, 4f);

                BuildingStolenResource.GetInstance().ShowStealingResourceEffect(baseUnity, type, true);
            }
        }

        public class OilBonus : IEffect {
            int m_Id;
            int m_ValueBonus;

            public OilBonus(int valueBonus, int Id) {
                m_ValueBonus = valueBonus;
                m_Id = Id;
            }

            public int Id {
                get {
                    return m_Id;
                }
            }

            /// <summary>
            /// Same steps as ThoriumBonus, but the amount goes to AddNano and the feedback uses
            /// RESOURCE_TYPE.Nano.
            /// </summary>
            public void ApplyEffect(BaseUnity baseUnity) {
                Player.GetInstance().GetData().AddNano(m_ValueBonus);
                RESOURCE_TYPE type = RESOURCE_TYPE.Nano;
                DorvenexUtility.ShowResourceFloatingText(baseUnity.GetTransform().position, m_ValueBonus, type, 4f);

                BuildingStolenResource.GetInstance().ShowStealingResourceEffect(baseUnity, type, true);
            }
        }

        public class CrystalBonus : IEffect {
            int m_Id;
            int m_ValueBonus;

            public CrystalBonus(int valueBonus, int Id) {
                m_ValueBonus = valueBonus;
                m_Id = Id;
            }

            public int Id {
                get {
                    return m_Id;
                }
            }

            /// <summary>
            /// Only shows feedback: the floating amount and the resource effect for
            /// RESOURCE_TYPE.Cash at the collecting unit.
            /// </summary>
            public void ApplyEffect(BaseUnity baseUnity) {
                RESOURCE_TYPE type = RESOURCE_TYPE.Cash;
                DorvenexUtility.ShowResourceFloatingText(baseUnity.GetTransform().position, m_ValueBonus, type, 4f);

                BuildingStolenResource.GetInstance().ShowStealingResourceEffect(baseUnity, type, true);
            }
        }

        public class DoubleDamage : IEffect {
            int m_Id;
            float m_DamageMultiplier;
            float m_Duration;

            public DoubleDamage(float damageMultiplier, float duration, int Id) {
                m_DamageMultiplier = damageMultiplier;
                m_Duration = duration;
                m_Id = Id;
            }

            public int Id {
                get {
                    return m_Id;
                }
            }

            /// <summary>
            /// Passes the extra damage above the base, m_DamageMultiplier - 1, so a multiplier of 2
            /// becomes 1; the ApplyDoubleDamage object is not kept here.
            /// </summary>
            public void ApplyEffect(BaseUnity baseUnity) {
                new ApplyDoubleDamage(baseUnity, m_DamageMultiplier - 1, m_Duration, baseUnity);

                // Feedback text
                ShowEffectFeedbackText(baseUnity.GetTransform(), Lokaki.GetText(1394));
            }
        }

        public class Haste : IEffect {
            int m_Id;
            float m_WalkSpeedMultiplier;
            float m_Duration;

            public Haste(float walkSpeedMultiplier, float duration, int Id) {
                m_WalkSpeedMultiplier = walkSpeedMultiplier;
                m_Duration = duration;
                m_Id = Id;
            }

            public int Id {
                get {
                    return m_Id;
                }
            }

            /// <summary>
            /// Passes -(m_WalkSpeedMultiplier - 1) to ApplyHaste, so a multiplier of 1.5 becomes
            /// -0.5 and 1 becomes 0; the sign is the reverse of DoubleDamage's.
            /// </summary>
            public void ApplyEffect(BaseUnity baseUnity) {
                new ApplyHaste(baseUnity, -(m_WalkSpeedMultiplier - 1), m_Duration, baseUnity);

                // Feedback text
                ShowEffectFeedbackText(baseUnity.GetTransform(), Lokaki.GetText(1395));
            }

            [System.Diagnostics.ConditionalAttribute("DEBUG_HASTE_ON")]
            void PrintSkillDetail(BaseUnity baseUnity) {
                CoroutineManager.StartNotManageCoroutine(Observer(() => { }, 20));
            }
        }

        public class CoolDown : IEffect {
            int m_Id;
            float m_CooldownMultiplier;
            float m_Duration;
            WaitForSeconds m_WaitingTime;

            public CoolDown(float cooldownMultiplier, float duration, int Id) {
                m_CooldownMultiplier = cooldownMultiplier;
                m_Duration = duration;
                m_WaitingTime = new WaitForSeconds(duration);
                m_Id = Id;
            }

            public int Id {
                get {
                    return m_Id;
                }
            }

            /// <summary>
            /// Only heroes get the cooldown change; any other BaseUnity returns before both the
            /// effect and the feedback text, so nothing is shown.
            /// </summary>
            public void ApplyEffect(BaseUnity baseUnity) {
                BaseHero hero = baseUnity as BaseHero;
                if (hero == null) {
                    return;
                }

                new CooldownEffect(hero, m_CooldownMultiplier, m_Duration, hero);

                // Feedback text
                ShowEffectFeedbackText(baseUnity.GetTransform(), Lokaki.GetText(1398));
            }
        }

        public class UnitEffect : IEffect {
            EnemyType m_type;
            int m_Id;
            int m_NumUnits;
            /// <summary>
            /// Set on each ApplyEffect and read on every Spawn step, so units appear around the
            /// collector's current position; a later ApplyEffect on this instance moves the centre
            /// of a spawn still running.
            /// </summary>
            Transform m_pUnitPos;

            public UnitEffect(EnemyType unit, int numUnits, int Id) {
                m_Id = Id;
                m_type = unit;
                m_NumUnits = numUnits;
            }

            public int Id {
                get {
                    return m_Id;
                }
            }

            public void ApplyEffect(BaseUnity baseUnity) {
                m_pUnitPos = baseUnity.transform;
                // Spawning runs as a coroutine through Scheduler, so ApplyEffect returns and shows
                // its text before the units appear.
                Scheduler.Execute(Spawn());

                ShowEffectFeedbackText(baseUnity.GetTransform(), Lokaki.GetText(1396));
            }

            /// <summary>
            /// Spawns m_NumUnits team-1 units, one every 0.1 seconds, so 5 units take about half a
            /// second; a count of zero or below spawns none.
            /// </summary>
            private IEnumerator Spawn() {
                TroopsManager pTM = TroopsManager.GetInstance();
                const float fWaitTime = 0.1f;

                for(int i = 0; i < m_NumUnits; ++i) {
                    Vector3 vPos = m_pUnitPos.position;
                    // Random.Range with int arguments excludes the maximum, so each offset is a
                    // whole number from -4 to 3.
                    vPos.x += UnityEngine.Random.Range(-4, 4);
                    vPos.z += UnityEngine.Random.Range(-4, 4);
                    // Snaps the point to the nearest node of the active pathfinding graph; when no
                    // node is found the random point is used as is.
                    Pathfinding.GraphNode pOwnerNode = AstarPath.active.GetNearest(vPos, Pathfinding.NNConstraint.Default).node;
                    if(pOwnerNode != null) {
                        vPos = pOwnerNode.PositionV3;
                    }

                    UnitsFactory.SpawnPlayersUnit(m_type, TeamType.TEAM_1, vPos, true);
                    // The spawn particle is shown only when the troop pool exists; the unit is
                    // spawned either way.
                    if(pTM.GetTroopSpawnPool() != null) {
                        pTM.GetTroopSpawnPool().Spawn<ParticlePoolObject>(vPos, Quaternion.identity);
                    }

                    yield return new WaitForSeconds(fWaitTime);
                }
            }
        }
    }
}
