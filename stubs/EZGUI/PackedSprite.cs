// Stand-in for the EZ GUI asset (Above & Beyond Software, SpriteManager 2 part): PackedSprite, a
// sprite whose frames come from a packed atlas; it plays its animations as AutoSpriteBase does.
using UnityEngine;

public class PackedSprite : AutoSpriteBase
{
}
