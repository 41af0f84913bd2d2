/*
 * An aura subtype that adds nothing to its base class.
 */
using UnityEngine;

public class ExplodeAttackComplonent : BaseAura
{
}
