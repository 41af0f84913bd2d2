/*
 * Enemy subclass adding no members; all behaviour comes from BaseEnemy.
 */
using UnityEngine;

public class PrayingMantis : BaseEnemy
{
}
