/// <summary>
/// Which army a save or count is about: the player's own troops (Default), the defenders
/// (Defensor) or the troops the clan donated (Clan). None asks for all of them.
/// </summary>
public enum ARMY_TYPE
{
	None,
	Default,
	Defensor,
	Clan,
}
