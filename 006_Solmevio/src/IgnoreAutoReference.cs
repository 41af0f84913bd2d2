using System;

/// <summary>
/// Marks a serialized field that the automatic reference scan leaves alone.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class IgnoreAutoReference : Attribute
{
}
