using UnityEngine;

/// <summary>
/// Companion that sets itself to team 1 on Start; its Update and attacks do nothing.
/// </summary>
public class SoldierCompanion : BaseCompanion 
{
	// Use this for initialization
	void Start () 
	{
		Initialize();
		SetCurrentTeam(TeamType.TEAM_1);
	}

    public override void Initialize()
    {
        base.Initialize();
    }
	
	// Update is called once per frame
	override public void Update () 
	{
	}

    public override void BasicAttack()
    {
    }

    public void OnStartAttack()
    {
    }
}
