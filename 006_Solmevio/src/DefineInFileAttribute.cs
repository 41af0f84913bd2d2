using System;

/// <summary>
/// Names the feature a class belongs to (its name, the owner type and the group it is listed under).
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class DefineInFileAttribute : Attribute
{
	public string Name { get; protected set; }
	public Type Owner { get; protected set; }
	public string Group { get; protected set; }

	public DefineInFileAttribute(string sName)
	{
		Name = sName;
	}

	public DefineInFileAttribute(string sName, string sGroup)
	{
		Name = sName;
		Group = sGroup;
	}

	public DefineInFileAttribute(string sName, Type pOwner, string sGroup)
	{
		Name = sName;
		Owner = pOwner;
		Group = sGroup;
	}
}
