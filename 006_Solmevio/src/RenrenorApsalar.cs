/*
 * Empty MonoBehaviour marked obsolete, with no fields or methods.
 */
using UnityEngine;

[System.Obsolete]
public class RenrenorApsalar : MonoBehaviour 
{
}
