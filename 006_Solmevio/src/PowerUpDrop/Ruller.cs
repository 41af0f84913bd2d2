/*
 * Holds static power-up state for a battle: Receive turns server entries into an ordered list of
 * effects, records them for replay and fires the callback given to Initialize, and GetRandomEffect
 * hands those effects out one by one through a cursor that RandMaxNumDrops resets. It also keeps
 * the destruction-percentage mapping and a list of spawned drops for lookup by index.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace PowerUpDrop {
    public static class Ruller {

        /// <summary>
        /// Cursor into m_Effects; it counts effects handed out and is reset to zero only by
        /// RandMaxNumDrops.
        /// </summary>
        public static int m_NumDropsRetrieved = 0;
        static Action m_OnReceiveDataFinish;
        static List<IEffect> m_Effects;
        static Vector4 m_DestructionMapping;
        static float m_ExpirationTime;

        static List<DropSystem.IDrop<IEffect>> m_lSpawnedDrops;

        public static void Initialize(Action OnReceiveDataFinish) {
            m_OnReceiveDataFinish = OnReceiveDataFinish;
        }

        /// <summary>
        /// Returns effects in list order rather than by chance: the first call gives m_Effects[0],
        /// the next m_Effects[1], and once all MaxNumDrops are handed out it throws.
        /// </summary>
        public static IEffect GetRandomEffect() {
            if (m_NumDropsRetrieved == MaxNumDrops)
                throw new Exception("No more drops left.");

            return m_Effects[m_NumDropsRetrieved++];
        }

        public static void Prepare()
        {
        }

        public static void Receive(ArrayList PowerupData) {
                // The four destruction percentages come from the server definitions before any
                // effect is parsed.
                m_DestructionMapping = WebServiceHandler.GetInstance().m_ServerDefs.GetPowerupDropPercentages();

			// Register for replay
			ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.REGISTER_POWER_UPS, ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime, PowerupData.ToArray());

                // The raw entries are recorded for replay before parsing, and the list is rebuilt
                // on every call, dropping effects from an earlier Receive.
                m_Effects = new List<IEffect>(PowerupData.Count);

            foreach(Hashtable Effect in PowerupData) {
                JsonObjectHelper Content = new JsonObjectHelper(Effect);
                // Each entry gives a type, an id (-1 when missing) and parameters p1 and p2, read
                // with -1 as the fallback.
                EFFECT Type = Content.GetEnum<EFFECT>("type");
                int id = Content.GetInt("id", -1);
                
                IEffect pEffect = null;
				// Health, Cooldown, DoubleDamage and Haste read p1 and p2 as floats; the resource
				// bonuses and the unit effects read p1 as an integer, each unit effect with its
				// fixed enemy type.
				if(Type == EFFECT.Health)
						pEffect = new Effects.Health(Content.GetFloat("p1", -1), Content.GetFloat("p2", -1), id);
					else if(Type == EFFECT.Beetle)
						pEffect = new Effects.UnitEffect(EnemyType.ENEMY_BEETLE, Content.GetInt("p1", -1), id);
					else if(Type == EFFECT.Cooldown)
						pEffect = new Effects.CoolDown(Content.GetFloat("p1", -1), Content.GetFloat("p2", -1), id);
					else if(Type == EFFECT.CrystalBonus)
						pEffect = new Effects.CrystalBonus(Content.GetInt("p1", -1), id);
					else if(Type == EFFECT.DoubleDamage)
						pEffect = new Effects.DoubleDamage(Content.GetFloat("p1", -1), Content.GetFloat("p2", -1), id);
					else if(Type == EFFECT.Haste)
						pEffect = new Effects.Haste(Content.GetFloat("p1", -1), Content.GetFloat("p2", -1), id);
					else if(Type == EFFECT.LadyFire)
						pEffect = new Effects.UnitEffect(EnemyType.ENEMY_FIRE_BEETLE, Content.GetInt("p1", -1), id);
					else if(Type == EFFECT.Mosquito)
						pEffect = new Effects.UnitEffect(EnemyType.ENEMY_MOSQUITO, Content.GetInt("p1", -1), id);
					else if(Type == EFFECT.OilBonus)
						pEffect = new Effects.OilBonus(Content.GetInt("p1", -1), id);
					else if(Type == EFFECT.ThoriumBonus)
						pEffect = new Effects.ThoriumBonus(Content.GetInt("p1", -1), id);
					else if(Type == EFFECT.RolyPoly)
						pEffect = new Effects.UnitEffect(EnemyType.ENEMY_TATU_BALL, Content.GetInt("p1", -1), id);
					else if(Type == EFFECT.Spider)
						pEffect = new Effects.UnitEffect(EnemyType.ENEMY_SPIDER, Content.GetInt("p1", -1), id);
					else if(Type == EFFECT.Thief)
						pEffect = new Effects.UnitEffect(EnemyType.ENEMY_THIEF, Content.GetInt("p1", -1), id);
					else if(Type == EFFECT.Tick)
						pEffect = new Effects.UnitEffect(EnemyType.ENEMY_TICK, Content.GetInt("p1", -1), id);
                
                // Entries whose type matches no branch leave pEffect null and are skipped, so
                // MaxNumDrops can be smaller than PowerupData.Count.
                if (pEffect != null)
                    m_Effects.Add(pEffect);
            }

            // Fires only when Initialize set a callback; Engine passes its Prepare, which starts
            // the drops.
            if (m_OnReceiveDataFinish != null)
                m_OnReceiveDataFinish();
        }

        /// <summary>
        /// Replaces the whole list with a one-item list holding pEffect; the cursor is left as it
        /// is.
        /// </summary>
        public static void SetEffect(IEffect pEffect) {
            m_Effects = new List<IEffect>(1);
            m_Effects.Add(pEffect);
        }

        /// <summary>
        /// Each debug helper appends to the current list, creating it if needed, and calls to it
        /// are removed unless its symbol is defined.
        /// </summary>
        [System.Diagnostics.ConditionalAttribute("DEBUG_HEALTH_EFFECT_ON")]
        public static void DEBUG_CreateHealthEffect() {
            if (m_Effects == null) {
                m_Effects = new List<IEffect>();
            }
            m_Effects.Add(new Effects.Health(0.1f, 5, 0));
            m_Effects.Add(new Effects.Health(0.2f, 5, 0));
        }

        [System.Diagnostics.ConditionalAttribute("DEBUG_COOLDOWN_EFFECT_ON")]
        public static void DEBUG_CreateCoolddownEffect() {
            if (m_Effects == null) {
                m_Effects = new List<IEffect>();
            }
            m_Effects.Add(new Effects.CoolDown(0.1f, 15, 0));
            m_Effects.Add(new Effects.CoolDown(0.1f, 15, 0));
        }

        [System.Diagnostics.ConditionalAttribute("DEBUG_HASTE_EFFECT_ON")]
        public static void DEBUG_CreateHasteEffect() {
            if (m_Effects == null) {
                m_Effects = new List<IEffect>();
            }
            m_Effects.Add(new Effects.Haste(1.5f, 10, 0));
            m_Effects.Add(new Effects.Haste(1.5f, 10, 0));
        }

        [System.Diagnostics.ConditionalAttribute("DEBUG_UNIT_EFFECT_ON")]
        public static void DEBUG_CreateUnitEffect() {
            if (m_Effects == null) {
                m_Effects = new List<IEffect>();
            }
			m_Effects.Add(new Effects.UnitEffect(EnemyType.ENEMY_SPIDER, 3, 0));
			m_Effects.Add(new Effects.UnitEffect(EnemyType.ENEMY_SPIDER, 3, 0));
        }

        [System.Diagnostics.ConditionalAttribute("DEBUG_DOUBLE_DAMAGE_EFFECT_ON")]
        public static void DEBUG_CreateDoubleDamageEffect() {
            if (m_Effects == null) {
                m_Effects = new List<IEffect>();
            }
            m_Effects.Add(new Effects.DoubleDamage(2f, 30f, 0));
            m_Effects.Add(new Effects.DoubleDamage(2f, 30f, 0));
            m_Effects.Add(new Effects.DoubleDamage(2f, 30f, 0));
        }

        [System.Diagnostics.ConditionalAttribute("DEBUG_THORIUM_BONUS_ON")]
        public static void DEBUG_CreateThoriumBonusEffect() {
            if (m_Effects == null) {
                m_Effects = new List<IEffect>();
            }
            m_Effects.Add(new Effects.ThoriumBonus(500, 0));
            m_Effects.Add(new Effects.ThoriumBonus(500, 0));
        }

        [System.Diagnostics.ConditionalAttribute("DEBUG_OIL_BONUS_ON")]
        public static void DEBUG_CreateOilBonusEffect() {
            if (m_Effects == null) {
                m_Effects = new List<IEffect>();
            }
            m_Effects.Add(new Effects.OilBonus(500, 0));
            m_Effects.Add(new Effects.OilBonus(500, 0));
        }

        [System.Diagnostics.ConditionalAttribute("DEBUG_CRYSTAL_BONUS_ON")]
        public static void DEBUG_CreateCrystalBonusEffect() {
            if (m_Effects == null) {
                m_Effects = new List<IEffect>();
            }
            m_Effects.Add(new Effects.CrystalBonus(20, 0));
            m_Effects.Add(new Effects.CrystalBonus(20, 0));
        }

        public static float DestructionPercentage(int index) {
            // Indexes the Vector4 received from the server, so valid indexes are 0 to 3 (x, y, z,
            // w).
            return m_DestructionMapping[index];
        }

        /// <summary>
        /// Counts parsed effects, not server entries; GetRandomEffect compares the cursor with this
        /// value.
        /// </summary>
        public static int MaxNumDrops {
            get {
                return m_Effects.Count;
            }
        }

        /// <summary>
        /// Reading this property has a side effect: it resets the retrieval cursor to zero before
        /// returning the number of effects.
        /// </summary>
        public static int RandMaxNumDrops {
            get {
                m_NumDropsRetrieved = 0;
                return m_Effects.Count;
            }
        }

        public static void RegisterSpawnedDrop(DropSystem.IDrop<IEffect> drop)
        {
            // The list is created on the first registration and kept across calls.
            if(m_lSpawnedDrops == null)
                m_lSpawnedDrops = new List<DropSystem.IDrop<IEffect>>();

            m_lSpawnedDrops.Add(drop);
        }

        public static DropSystem.IDrop<IEffect> GetSpawnedDrop(int iIndex)
        {
            return m_lSpawnedDrops[iIndex];
        }

        public static int GetSpawnedDropIndex(Drop drop)
        {
            // Returns -1 when the drop was never registered.
            return m_lSpawnedDrops.IndexOf(drop);
        }
    }
}
