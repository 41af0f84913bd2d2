/*
 * Drives a storage building's look from its fill amount: the window lights, the model state and a
 * blinking full-resource effect. SetOwner must run first, because it caches the owner as
 * ICapacityBuilding and creates the light lists. Update and OnLevelChanged both hand
 * FindBuildingModel to Scheduler.Execute. FindBuildingModel fetches the store model again and then
 * calls UpdateLights, which rebuilds the window list, handles the full effect and lights windows.
 * It then calls UpdateView, which maps the fill to a model state. The effect transform and the
 * blink flag persist between passes, so the effect is spawned only once and the blink is cancelled
 * only once.
 */
using UnityEngine;
using System.Collections.Generic;

public class CapacityChangeBehaviour : BaseViewBehaviour
{
    /// <summary>
    /// Set only when the owner implements ICapacityBuilding. The other methods read it without a
    /// null check.
    /// </summary>
    protected ICapacityBuilding m_pCapacityBuilding;
    protected BuildingModelStore m_pBuildingModelStore;

    private SpawnPool m_resourcesLightsPool = null;
    private Transform m_tResorucesFullEffect = null;

    protected List<GameObject> m_spawnedLights;

    private int m_iNumberOfWindowsOn;

    private List<GameObject> m_turnedLights;

    /// <summary>
    /// True from the pass that spawns the full effect until the fill drops below 1, so CancelBlink
    /// runs once per full episode.
    /// </summary>
    private bool m_bIsBlinking = false;

    public override void SetOwner(BaseBuilding pOwner)
    { 
        base.SetOwner(pOwner);

        if (m_pOwner != null)
        {
            if (pOwner is ICapacityBuilding)
            {
                m_pCapacityBuilding = (ICapacityBuilding)pOwner;
                BuildingSettings clone = new BuildingSettings();
                clone.CopyFrom(pOwner.m_pBuildingSettings);
                // The lists are created only for the first owner; later SetOwner calls keep the
                // existing ones.
                if (m_spawnedLights == null)
                {
                    m_spawnedLights = new List<GameObject>();
                    m_turnedLights = new List<GameObject>();
                }
            }
            else
            {
                Debug.LogError("Attempt to add a CapacityChangeBehaviour to a BaseBuilding that is not a ICapacityBuilding!", pOwner.gameObject);
            }
        }        
    }

    public override void Update()
    {
        base.Update();

        // Queues the model lookup and refresh on every frame instead of calling it directly.
        Scheduler.Execute(FindBuildingModel);
    }

    public override void OnLevelChanged(int iOldLevel, int iNewLevel)
    {
        base.OnLevelChanged(iOldLevel, iNewLevel);

        // Drops the current full effect before the refresh. If the store is still full,
        // UpdateLights then spawns a new effect and places it at the current model's mesh height.
        ResetResourcesFullEffect();
        Scheduler.Execute(FindBuildingModel);
    }

    protected void UpdateView()
    {
        if (m_pCapacityBuilding.IsFilllEnabled())
        {
            UpdateView(m_pBuildingModelStore, m_pCapacityBuilding.GetFilledAmount());
        }
    }

    /// <summary>
    /// Accepts any model but acts only on BuildingModelStore; null and other types are ignored.
    /// Below 0.2 gives state 0, below 0.7 gives 1, below 0.99 gives 2, and anything else gives 3.
    /// For example, 0.5 gives 1 and 0.995 gives 3.
    /// </summary>
    public static void UpdateView(BuildingModel pModel, float fFilledPercentage)
    {
        if (pModel is BuildingModelStore)
        {
            BuildingModelStore pModelStore = (BuildingModelStore)pModel;
            pModel.gameObject.SetActive(true);

            // NaN fails every comparison below and would fall through to state 3, so it is forced
            // to 0 (empty).
            if(float.IsNaN(fFilledPercentage))
            {
                fFilledPercentage = 0.0f;
            }


            int iBuildingState = 0;

            if (fFilledPercentage < 0.2f)
            {
                iBuildingState = 0;
            }
            else if (fFilledPercentage < 0.7f)
            {
                iBuildingState = 1;
            }
            else
            {
                if (fFilledPercentage < 0.99f)
                {
                    iBuildingState = 2;
                }
                else
                {
                    iBuildingState = 3;
                }

            }

            pModelStore.SetState(iBuildingState);
        }
    }

    private void UpdateLights()
    {
        if (m_pBuildingModelStore != null)
        {
            // Each pass rebuilds both lists from the model's current windows and hides all of
            // them. Null window slots are skipped.
            Transform[] spawnedLights = m_pBuildingModelStore.GetWindows();

            if (spawnedLights != null)
            {
                if (m_turnedLights != null)
                {
                    m_turnedLights.Clear();
                }
                else
                {
                    m_turnedLights = new List<GameObject>();
                }

                if (m_spawnedLights != null)
                {
                    m_spawnedLights.Clear();
                }
                else
                {
                    m_spawnedLights = new List<GameObject>();
                }

                for (int i = 0; i < spawnedLights.Length; i++)
                {
                    if (spawnedLights[i] != null)
                    {
                        m_spawnedLights.Add(spawnedLights[i].gameObject);
                        spawnedLights[i].gameObject.SetActive(false);
                    }
                }
            }

            float fStorageCapacty = m_pCapacityBuilding.GetFilledAmount();

            // At full (>= 1), the effect is spawned and blinking starts only when no effect exists
            // yet. The effect's position, at the model's mesh height under the owner's transform,
            // is set again on every pass.
            if (fStorageCapacty >= 1)
            {
				if(m_tResorucesFullEffect == null)
				{
                    m_bIsBlinking = true;
					m_tResorucesFullEffect = GetResourcesFullEffectPool().Spawn<Transform>();
					m_pBuildingModelStore.DoBlink(.5f);
				}

                if (m_tResorucesFullEffect != null)
                {
                    Vector3 vPos = Vector3.zero;
                    vPos.y = m_pBuildingModelStore.GetMeshSize().y;
                    m_tResorucesFullEffect.parent = m_pOwner.GetTransform();
                    m_tResorucesFullEffect.localPosition = vPos;
                }
            }
            else if(m_bIsBlinking)
			{
                m_bIsBlinking = false;
				m_pBuildingModelStore.CancelBlink();
				if(m_tResorucesFullEffect != null)
				{
					ResetResourcesFullEffect();
				}
			}

            if (spawnedLights != null)
            {
                TurnOnLights(fStorageCapacty, spawnedLights);
            }
        }
    }

    public void TurnOnLights(float fCapacty, Transform[] pSpawnedLights)
    {
        // Any exception inside is logged and swallowed, so windows already switched stay as they
        // are.
        try
        {
            // The lit count is the floored share of windows; for example, 10 windows at 0.45 fill
            // gives 4. Windows are lit in array order, starting from index 0.
            m_iNumberOfWindowsOn = Mathf.FloorToInt(pSpawnedLights.Length * fCapacty);

            for (int i = 0; i < pSpawnedLights.Length; i++)
            {
                if (pSpawnedLights[i])
                {
                    pSpawnedLights[i].gameObject.SetActive(false);
                }
            }

            for (int i = 0; i < m_iNumberOfWindowsOn; i++)
            {
                if (pSpawnedLights[i])
                {
                    // Uses the same index in m_spawnedLights as in the array passed in.
                    if (m_spawnedLights[i])
                    {
                        pSpawnedLights[i].gameObject.SetActive(true);
                        m_turnedLights.Add(m_spawnedLights[i]);
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.Log("fudeu " + e.Message);
        }
    }

	public void FindBuildingModel()
	{
		// Only StoreBuilding owners refresh the model. Otherwise the previous value, possibly
		// null, is kept, and the update steps below skip a null model.
		if (m_pOwner is StoreBuilding)
		{
			m_pBuildingModelStore = (m_pOwner as StoreBuilding).GetBuildingModelStore();
		}
		UpdateLights();
		UpdateView();
	}

    public void ResetResourcesFullEffect()
    {
        if (m_tResorucesFullEffect != null)
        {
            // The effect is unparented before it goes back to the pool, so it no longer follows
            // the building. The field is cleared even when nothing was spawned.
            m_tResorucesFullEffect.parent = null;
            GetResourcesFullEffectPool().Despawn(m_tResorucesFullEffect.gameObject);
        }

        m_tResorucesFullEffect = null;
    }

    public SpawnPool GetResourcesFullEffectPool()
    {
        if (m_resourcesLightsPool == null)
        {
            // Only Nano and Thorium map to pools. For other types the cache stays null and the
            // lookup runs again on every call.
            switch (m_pCapacityBuilding.GetResourcesType())
            {
                case RESOURCE_TYPE.Nano:
                    m_resourcesLightsPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_OilFullPool");
                    break;
                case RESOURCE_TYPE.Thorium:
                    m_resourcesLightsPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_ThoriumFullPool");
                    break;
            }
        }		

        return m_resourcesLightsPool;
    }
}
