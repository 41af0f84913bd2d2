/*
 * A placeholder building whose footprint grows with its level. At start and on every level change,
 * its size, tile size and fake properties are set to the level plus two, and it is re-registered
 * on the tile grid. In management it shows a scaled drop model, an effect and a collider;
 * elsewhere the model is destroyed and a battle only applies a static shadow.
 */
using UnityEngine;

public class FakeDropArea : BaseBuilding
{
    public static int StartLevel = 1;
    public GameObject m_DropModel;

    protected override void Awake()
    {
        // The building type is set before base.Awake runs.
        if (m_pBuildingSettings != null)
        {
            m_pBuildingSettings.m_eBuildingType = BUILDING_TYPE.FakeDropArea;
        }

        base.Awake();
    }

    public override void Start()
    {
        base.Start();

        RefreshDropArea();
        SetBuildingOnGrid();

        // RefreshDropArea touches m_DropModel only in management, so destroying it in other modes
        // does not affect it.
        if (!GameModeChanger.IsManaging())
        {
            Destroy(m_DropModel);
            m_DropModel = null;
        }
    }

    public void RefreshDropArea()
    {
        SetDropAreaStatic(false);
        m_pBuildingSettings.SetSize(GetLevel());
        if (GameModeChanger.IsManaging())
        {
            CreateDropAreaFX();
            StartCoroutine("HideDropAreaIn", 0.5f);

            // Example: level 2 gives a scale of (4/2)*5/5 = 2 and a collider edge of 5.
            float fScale = ((GetLevel() + 2) / 2f) * 5f / 5f;
            m_DropModel.transform.localScale = new Vector3(fScale, fScale, fScale);

            if (collider)
            {
                BoxCollider pBox = (BoxCollider)collider;
                float fValue = GetLevel() * 2.5f;
                pBox.size = new Vector3(fValue, fValue, fValue);
            }
        }
        m_pBuildingSettings.SetFakeProps(GetLevel() + 2, GetLevel());
        m_iTileSize = GetLevel() + 2;
        // The building is added back only if removal succeeded, which picks up the new tile size.
        if (BuildingsTileManager.GetInstance().RemoveBuilding(this))
        {
            BuildingsTileManager.GetInstance().AddBuilding(this);
        }
    }

    public override void CreateColliders()
    {
        if (GameModeChanger.IsFighting())
        {
			if (GetBuildingState() != BuildingState.Inactive)
			{
				SetStaticShadow();
			}
        }
        else
        {
            base.CreateColliders();
        }
    }

    protected override void Update()
    {
        base.Update();
    }

    public override void SetSelected(bool bIsSelected)
    {
        base.SetSelected(bIsSelected);
    }

    public override void SetLevel(int iLevel)
    {
        base.SetLevel(iLevel);
        RefreshDropArea();
        // Shared by all instances; holds the last level assigned.
        StartLevel = iLevel;
    }
}
