/*
 * Building that registers itself with the world's units manager in Start.
 */
using UnityEngine;
public class TestTower : BaseBuilding
{
    public TestTower()
    {
        
    }

    void Start()
    {
        GameWorld.GetUnitsManager().AddBuilding(this);
    }
}
