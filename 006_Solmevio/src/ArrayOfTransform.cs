/*
 * Serializable wrapper so Unity can store a Transform array; the indexer and both implicit
 * conversions work on the wrapped array itself.
 */
using System;
using UnityEngine;

[Serializable]
public class ArrayOfTransform 
{
  [SerializeField]
	public UnityEngine.Transform[] m_vArray;

	public UnityEngine.Transform this[int i]
	{
		get { return m_vArray[i]; }
		set { m_vArray[i] = value; }
	}

	public static implicit operator UnityEngine.Transform[](ArrayOfTransform pArray)
	{
		return pArray.m_vArray;
	}
	public static implicit operator ArrayOfTransform(UnityEngine.Transform[] vArray)
	{
		return new ArrayOfTransform { m_vArray = vArray };
	}
}
