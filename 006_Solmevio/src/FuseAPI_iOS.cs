/*
 * FuseAPI subclass with no members of its own; everything comes from FuseAPI.
 */
using UnityEngine;

public class FuseAPI_iOS : FuseAPI 
{
}
