/*
 * Treasure-hunt mission. One building is chosen as the treasure, given the mission's attack and
 * health, and marked with a hidden particle effect. Medals depend only on the treasure's health.
 * Init prefers buildings that carry single-player data and weights the pick by each one's rate;
 * with none, it draws random buildings instead. OnMedalEarned reveals the treasure at Bronze with
 * the camera, particle and floating text, and at Gold drops and destroys the particle.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BattleCalculatorTreasureHunt : BaseMissionCalculator {
    protected BaseBuilding m_pTreasureBuilding;
    protected GameObject m_pParticle;

    public BattleCalculatorTreasureHunt() {
    }

    /// <summary>
    /// Passed to ToFloat when reading each candidate's rate in GetBuildingsRate.
    /// </summary>
    public static float MAX_RATE = 1.0f;

    public override void Init(BattleInspector pBattleInspector, BaseBuilding[] vBuildings) {
        base.Init(pBattleInspector, vBuildings);

        BaseBuilding treasureBuilding = null;

        // Look for any buildings that has the assigned loot
        List<BaseBuilding> lstValids = new List<BaseBuilding>();
        for (int i = 0; i < vBuildings.Length; ++i) {
            BaseBuilding building = vBuildings[i];
            if (building != null && building.HasSinglePlayerData()) {
                lstValids.Add(building);
            }
        }

        BaseBuilding[] vValidSinglePlayerTreasure = lstValids.ToArray();

        if (vValidSinglePlayerTreasure.Length == 0) {
            // If none, assign a random available building for the loot
            VelsaniaRandom<BaseBuilding> random = new VelsaniaRandom<BaseBuilding>(vBuildings);
            // Makes up to one draw per building and stops at the first draw that is non-null, not
            // a barrier and not a fake drop area. If none qualifies, the last draw is kept as it
            // is.
            for (int i = 0; i < vBuildings.Length; ++i) {
                treasureBuilding = random.Next();
                if (treasureBuilding != null && !treasureBuilding.IsBarrier() && treasureBuilding.IsFakeDropArea() == false) {
                    break;
                }
            }
            // Uses the pick's gameObject as log context when there is a pick.
            Debug.LogWarning("No candidates for Treasure in this Mission! Assigning a random building as treasure: " + treasureBuilding, treasureBuilding != null ? treasureBuilding.gameObject : null);
        }
        else {
            // The rates are normalized so they can serve as weights for the random pick; the
            // weights line up by index with the candidates.
            float[] probabilityTable = GetBuildingsRate(vValidSinglePlayerTreasure);
            UtilityScript.NormalizeProbabilityArray(probabilityTable);
            treasureBuilding = UtilityScript.GetRandomValue(vValidSinglePlayerTreasure, probabilityTable);
        }

        SetTreasureBuilding(treasureBuilding);
    }

    /// <summary>
    /// Health at 100% or more gives None, above 50% gives Bronze, 50% or less while alive gives
    /// Silver, and a dead treasure gives Gold. For example, exactly 0.5 health gives Silver.
    /// </summary>
    public override MEDAL CalculateMedal() {
        if (m_pTreasureBuilding == null) {
            return MEDAL.None;
        }

        float fped = m_pTreasureBuilding.GetHealthPercentage();

        MEDAL eMedal;

        if (fped >= 1.0f) {
            eMedal = MEDAL.None;
        }
        else if (fped > 0.50f) {
            eMedal = MEDAL.Bronze;
        }
        else if (!m_pTreasureBuilding.IsDead()) {
            eMedal = MEDAL.Silver;
        }
        else {
            eMedal = MEDAL.Gold;
        }

        return eMedal;
    }

    public override bool IsBattleFinished() {
        // Attacker has won?
        if (base.IsBattleFinished()) {
            return true;
        }

        // Requires a treasure building to be set; destroying it ends the battle.
        if (m_pTreasureBuilding.IsDead()) {
            return true;
        }

        return false;
    }

    public override void OnMedalEarned(MEDAL eMedal) {
        base.OnMedalEarned(eMedal);

        if (eMedal == MEDAL.Bronze) {
            TutorialMisc.Finish("SinglePlayerFirstLevel_WaitHitTreasure");

            if (GetTreasureBuilding() != null) {
                // Focus camera on treasure
                DorvenexUtility.CameraMoveTo(GetTreasureBuilding().GetTransform().position, .75f, null);

                GetTreasureBuilding().GetHealthBarView().SetAutoDespawn(-1);

                if (m_pParticle != null) {
                    m_pParticle.SetActive(true);
                }

                GameTextInfo.Spawn(GetTreasureBuilding().GetTransform().position, Lokaki.GetText("In_Battle_Treasure_Building"), Defs.TOWER_FLOATING_TEXT_SPEED, Defs.TOWER_FLOATING_TEXT_DURATION, .5f);
            }
        }
        else if (eMedal == MEDAL.Gold) {
            if (m_pParticle != null) {
                float fTime = .3f;
                // Moves the particle down 20 units over 0.3s and destroys it after the same delay,
                // so the motion completes first.
                AnimatePosition.Do(m_pParticle, EZAnimation.ANIM_MODE.By, new Vector3(0, -20, 0), new EZAnimation.Interpolator(EZAnimation.quadraticInOut), fTime, 0, null, null);
                UnityEngine.Object.Destroy(m_pParticle, fTime);
            }
        }
    }

    /// <summary>
    /// The previous treasure is reloaded from its own settings before the swap, so only the current
    /// treasure keeps the mission's overridden stats.
    /// </summary>
    protected void SetTreasureBuilding(BaseBuilding pBuilding) {
        // Restore config values
        if (m_pTreasureBuilding != null) {
            m_pTreasureBuilding.LoadSettings(m_pTreasureBuilding.m_pBuildingSettings);
        }

        m_pTreasureBuilding = pBuilding;

        if (pBuilding != null) {
            OverwriteBuildingAttributes(pBuilding);
            // InitParticle reads m_pTreasureBuilding, so the assignment above must come first.
            InitParticle();
        }
    }

    public BaseBuilding GetTreasureBuilding() {
        return m_pTreasureBuilding;
    }

    protected void InitParticle() {
        BaseBuilding pBuilding = GetTreasureBuilding();
        if (pBuilding == null) {
            return;
        }

        string sParticleName = string.Empty;

        // Adjust rotation and size of particle according to building
        switch (pBuilding.GetBuildingType()) {
        case BUILDING_TYPE.MainHall:
        case BUILDING_TYPE.MainHallBoss:
            sParticleName = "FX_Treasure_AntQueen";
            break;
        case BUILDING_TYPE.Barrier:
            sParticleName = "FX_Treasure_Barrier";
            break;
        default: {
                if (pBuilding.GetTileSize() >= 4) {
                    sParticleName = "FX_Treasure_BigBase";
                }
                else {
                    sParticleName = "FX_Treasure_SmallBase";
                }
                break;
            }
        }

        // Clean old one
        if (m_pParticle != null) {
            // The old effect is destroyed so that only one particle stays attached when the
            // treasure changes.
            UnityEngine.Object.Destroy(m_pParticle);
            m_pParticle = null;
        }

        GameObject prefab = ResourceDefs.GetParticlesPrefab(sParticleName);
        if (prefab != null) {
            m_pParticle = UnityEngine.Object.Instantiate(prefab) as GameObject;
            Transform tTrans = m_pParticle.transform;
            // The particle is parented to the building at zero local offset and unit scale, so it
            // follows the building.
            tTrans.parent = pBuilding.GetTransform();
            tTrans.localPosition = Vector3.zero;
            tTrans.localScale = Vector3.one;

            m_pParticle.SetActive(false); // Only turn it on when it becomes visible to player
        }
    }

    /// <summary>
    /// Every building passed in must have single-player data, and the returned rates line up by
    /// index with the input array.
    /// </summary>
    public static float[] GetBuildingsRate(BaseBuilding[] vBuildings) {
        float[] vRateBuildings = new float[vBuildings.Length];

        for (int i = 0; i < vBuildings.Length; ++i) {
            float fRate = vBuildings[i].GetSinglePlayerData().ToFloat(MAX_RATE);
            vRateBuildings[i] = fRate;
        }

        return vRateBuildings;
    }
}
