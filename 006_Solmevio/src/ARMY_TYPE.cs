/// <summary>
/// Which army a save or count is about: the player's own (Default), or the troops the clan donated
/// (Clan). The player's defenders are saved and counted as its own army: Defensor and None (all of
/// the player's defensor factories) are Default under other names.
/// </summary>
public enum ARMY_TYPE
{
	Default,
	Clan,
	None = Default,
	Defensor = Default,
}
