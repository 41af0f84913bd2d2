/*
 * A BaseMonoBehaviour subclass holding a brother object, a start position, an instance number and
 * static counters shared by all instances.
 */
using UnityEngine;

public class Replayer : BaseMonoBehaviour {

	private static bool m_bStarted = false;
	private static int m_iCounter;
	private static int m_iInstancer;

	public GameObject m_Brother;
	private Vector3   m_pStart;
	private int m_iInstanceNumber;

	public Replayer()
	{		
	}
}
