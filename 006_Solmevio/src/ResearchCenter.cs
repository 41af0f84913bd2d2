using UnityEngine;

/**
    Manager of the ResearchCenter building
*/
public class ResearchCenter : ResearchBase
{
    // START OF METHODS ---------------------------------------------

    /** Start research */
    public void StartResearch(EnemyType eType)
    {
        StartResearch((object) eType);
        
        if (IsResearching())
        {
            int iTargetLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(eType);
            // Called after StartResearch and only if it took effect. The bot level has not been
            // raised yet, so this is the level being researched from.
            PushNotificationEvents.UpdateResearchNotification(eType, iTargetLevel);
        }
    }
    
    /** Get the researching target data (abstract) */
    protected override UnitData? GetTargetData(object researchTarget)
    {
        if (researchTarget.GetType() == typeof(EnemyType))
        {
            // Get the target type
            EnemyType eType = (EnemyType) researchTarget;

            // Current level of target
            int iLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(eType);
            
            // Researching data
            UnitData? researchData = GameDataReader.GetResearchData(eType, iLevel);
            return researchData;
        }
        
        // Otherwise
        return null;
    }

    /** Handle function when the research done [OVERRIDE] */
    protected override void OnResearchDone()
    {
        // Last researching enemy
        EnemyType eType = GetResearchingEnemy();

        // Add 1 level
        int iNextLevel = SceneBuildingInfo.GetBotResearchData().GetBotLevel(eType) + 1;
        // The event receives the new level before it is stored.
        EventsHelper.OnBotUpgraded(eType, iNextLevel);

        // Set bot level
        SceneBuildingInfo.SetBotLevel(eType, iNextLevel);

        // [1.1.1][Delay Refactoring] Clip the army data if any
        // [1.1.3][Code refactoring] Remove second checking
        if (GameModeChanger.IsManaging() && Player.GetInstance().GetArmyData() != null)
        {
            // Runs after the level change so the clip sees the new level.
            Player.GetInstance().GetArmyData().ClipUnits();
        }
        
        // Save the bot level data
        SceneBuildingInfo.SaveBotResearch();
        
        // [Base]
        base.OnResearchDone();

        // Update model animation
        UpdateModelAnimation();
        
        // [1.1.1][Code Refactoring]
        AchieveController.GetInstance().FullCheckAchievementsResearch();
    }

    /**
        Get the researching Enemy
        - If it doesn't exist in task data, default will be returned -> ENEMY_BEETLE
    */
    public EnemyType GetResearchingEnemy()
    {
        // Differ only if the enemy type does exist
        if (m_eResearchingTarget != null && System.Enum.IsDefined(typeof(EnemyType), m_eResearchingTarget.ToString()))
        {
            return (EnemyType) System.Enum.Parse(typeof(EnemyType), m_eResearchingTarget.ToString());
        }
        
        // Default enemy
        return EnemyType.ENEMY_BEETLE;
    }
    
    /** Get the researching target name (abstract) [OVERRIDE] */
    protected override string GetResearchingTargetName()
    {
        return DorvenexUtility.EnemyTypeToString(GetResearchingEnemy());
    }

    /** Update the model animation */
    protected override void UpdateModelAnimation()
    {
        // Init
        if (GetBuildingModel() is BuildingModelAnimated)
        {
            BuildingModelAnimated buildingAnimationModel = (BuildingModelAnimated) GetBuildingModel();
            
            // Condition for idle
            if (
                m_eBuildingState != BuildingState.onConstruct &&
                !IsRepairing() &&
                !IsUpgrading() &&
                IsResearching()
            )
            {
                // Restarting is skipped while the animation already plays, because this is called
                // again on every state refresh.
                if (!buildingAnimationModel.IsPlaying())
                {
                    buildingAnimationModel.Play("Idle", true);
                }
            }
            // Stop animation
            else
            {
                buildingAnimationModel.Stop();
            }
        }
    }

    // END OF METHODS -----------------------------------------------
}
