using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class RenrenorFuseboxx : MonoBehaviour
{
    public static void RegisterTapjoyReward(int iAmount)
    {
    }

    public static void RegisterCurrency(int iType, int iValue)
    {
    }

    public static void RegisterUserSource(int iType)
    {
    }
}
