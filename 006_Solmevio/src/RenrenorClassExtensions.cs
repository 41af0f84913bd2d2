using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class RenrenorClassExtensions
{
    public static void AnimateFade(this UIListItemContainer obj, float fadeTime, float delay, bool getInactive = false)
    {
        Component[] comp = obj.GetComponentsInChildren(typeof(IColorable), getInactive);
        Component thisComp = obj.GetComponent(typeof(IColorable));

        List<IColorable> colorableComp = new List<IColorable>();
        for (int i = 0; i < comp.Length; i++)
        {
            colorableComp.Add((IColorable)comp[i]);
        }
        if (thisComp != null) colorableComp.Add((IColorable)thisComp);

        if (comp != null)
        {
			VelsaniaFade.DoAlpha(
				colorableComp.ToArray(),  
                        EZAnimation.ANIM_MODE.To
                        , 1.0f
                        , EZAnimation.linear
                        , fadeTime
                        , delay
                        , null
#if USE_EZ_ANIMATION_DELEGATES
						, null
#endif
						);
        }
    }

    public static void SetItemAlpha(this UIListItemContainer obj, float alpha, bool getInactive = false)
    {
        Component[] comp = obj.GetComponentsInChildren(typeof(IColorable), getInactive);
        Component thisComp = obj.GetComponent(typeof(IColorable));

        for (int i = 0; i < comp.Length; i++)
        {
            IColorable color = (IColorable)comp[i];
            color.SetColorAlpha(alpha);
        }
        if (thisComp != null)
        {
            ((IColorable)thisComp).SetColorAlpha(alpha);
        }
    }

    public static void AddItemFading(this UIScrollList list, UIListItemContainer item, float fade = 0.15f, float delay = 0f, bool getInactive = false)
    {
        if (item != null)
        {
            SetItemAlpha(item, 0.0f, getInactive);
            AnimateFade(item, fade, delay, getInactive);
            list.AddItem(item);
        }
        else
        {
            UnityEngine.Debug.LogWarning("Can't add null items to the list");
        }
    }

    public static BaseBuilding GetClosestBuildingOfType(this BaseBuilding pBuild, BUILDING_TYPE eType)
    {
        EncodedList<BaseBuilding> pList = BuildingsInfoManager.GetInstance().GetBuildingList(new BUILDING_TYPE[]{ eType });
        if (pList == null )
        {
            return null;
        }
        Vector3 vBuildingPos = pBuild.transform.position;
        BaseBuilding pFinalBuilding = null;

        for ( int i = 0; i < pList.Count; i++ )
        {
            BaseBuilding pBuilding = pList[i];
            if (pFinalBuilding == null)
            {
                pFinalBuilding = pBuilding;
                continue;
            }

            float fOldDistance = Vector3.Distance(vBuildingPos, pFinalBuilding.GetTransform().position);
            float fNewDistnace = Vector3.Distance(vBuildingPos, pBuilding.GetTransform().position);

            if (fNewDistnace < fOldDistance)
            {
                pFinalBuilding = pBuilding;
            }
        }

        if ( pFinalBuilding == null )
        {
            return null;
        }

        return pFinalBuilding;
    }

	public static string ToDebugString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
	{
		return "{" + string.Join(",", dictionary.Select(kv => kv.Key + "=" + kv.Value).ToArray()) + "}";
	}
}
