/// <summary>
/// Converts a hero's experience points to levels and progress using a per-hero table of thresholds
/// read from the game data. Entry i is the total experience needed to go from level i to level i+1,
/// and the table length is the maximum level. Every method reloads the table through GetLevels.
/// </summary>
public class ExperienceSystem
{
    protected static int[] GetLevels(HeroType eHero)
    {
        return GameDataReader.GetLevelExperience(eHero);
    }

    // Retrieves how much is the experience points needed to reach a specific level
    public static int GetLevelExp(HeroType eHero, int iLevel)
    {
        int[] vLevels = GetLevels(eHero);
        // Returns -1 for a level outside the table or when no table exists for the hero.
        if (iLevel < 0 || vLevels==null || iLevel >= vLevels.Length )
        {
            return -1;
        }

        return vLevels[iLevel];
    }

    // Retrieves the level for a given experience points amount.
    public static int GetLevelForExp(HeroType eHero, int iExpAmount, int iLevelOffset = 0)
	{
        // Experience at or above the last threshold gives the maximum level directly. For the
        // table [100, 250, 500], 600 experience gives 3.
        if (iExpAmount >= GetLevelExp(eHero, GetMaxLevel(eHero) - 1))
        {
            return GetMaxLevel(eHero);
        }

        int result = iLevelOffset;

        for (int i = iLevelOffset; i < GetLevels(eHero).Length; ++i)
        {
            int levelExp = GetLevelExp(eHero, i);

            // Each threshold reached raises the result to the next level. For 260 experience: 100
            // gives 1, 250 gives 2, and then 500 is not reached, so it returns 2.
            if (iExpAmount >= levelExp)
            {
				result = i+1;
            }
			else if(iExpAmount <= levelExp)
			{
				return result;
			}
		}

        return iLevelOffset;
    }

    // Calculates the progress of a hero experience to the next level
    public static float GetLevelProgress(HeroType eHero, int iExpAmount, int iCurrentLevel, ref int iNextLevelReqExp)
    {
        // At maximum level it returns 1 without writing the output threshold.
        if(iCurrentLevel >= GetMaxLevel(eHero))
        {
            return 1.0f;
        }
		
		// The next threshold is the table entry at the current level. The previous entry is the
		// floor of that level, and level 0 uses 0 as its floor.
		iNextLevelReqExp = GetLevelExp(eHero, iCurrentLevel);
        if (iExpAmount >= iNextLevelReqExp)
        {
            UnityEngine.Debug.LogWarning("check the level or exp,,, some parameter is wrong!");
            return 1.0f;
        }

        int iCurrentLevelExp = 0;
        if (iCurrentLevel > 0)
        {
			iCurrentLevelExp = GetLevelExp(eHero, iCurrentLevel - 1);
        }

        // For the table [100, 250, 500] at level 1 with 175 experience: (175 - 100) / (250 - 100)
        // = 0.5.
        float fCurrLevelExp = iExpAmount - iCurrentLevelExp;
		float fNextLevelExp = iNextLevelReqExp - iCurrentLevelExp;

        return fCurrLevelExp / fNextLevelExp;
    }

    public static float GetLevelProgress(HeroType eHero, int iExpAmount, int iCurrentLevel)
    {
        int iNextLevelReqExp = 0;
        return GetLevelProgress(eHero, iExpAmount, iCurrentLevel, ref iNextLevelReqExp);
    }

    public static bool IsMaxLevel( HeroType eHero, int iLevel ){        
        return iLevel >= GetMaxLevel(eHero);
    } 

    //Current max level
    public static int GetMaxLevel( HeroType eHero )
    {
        return GetLevels(eHero).Length;
    }


}
