/*
 * Scene singleton holding Transforms set in the Unity inspector. The tutorial chapters read them
 * as hero positions, spawn points and camera targets, and the Header attributes only group them in
 * the inspector.
 */
using UnityEngine;


public class TutorialBattlePositions : SingletonComponent<TutorialBattlePositions>
{
    [Header("--- Intro - Start positions")]
    public Transform Intro_HeroMaximus_RunFrom;
    public Transform Intro_HeroGilga_RunFrom;
    public Transform Intro_HeroIronLady_RunFrom;


    [Header("--- Intro - Finish positions")]
    public Transform Intro_HeroMaximus_RunTo;
    public Transform Intro_HeroGilga_RunTo;
    public Transform Intro_HeroIronLady_RunTo;

    [Header("--- Intro - Defenders Positions")]
    public Transform[] Intro_DefMinions;
    public Transform[] Intro_DefBoss;
    public Transform Intro_DefTemplar;

    [Header("--- Intro - BattleHero ")]
    public Transform BattleHero_SwipeCameraPos;

    [Header("--- Intro - FullScale ")]
    public Transform FullScale_GoblinsDropPosition;
}
