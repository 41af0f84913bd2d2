/*
 * Holds only serialized fields: a reference transform, current position, offset, saved positions,
 * and a display duration, colour and output format.
 */
using UnityEngine;
using System.Collections.Generic;

public class CursorPositionView : MonoBehaviour
{
    public Transform m_relativeGameObject;
    public Vector3 m_currentCursorPosition;
	public Vector3  m_Offset = new Vector3(0f, 1f);

    public List<Vector3> m_SavedPositions;
    public float m_showPositionDuration = 10f;
    public Color m_showPositionColor = Color.red;
    public string m_outPutFormat = "new Vector3({0}f, {1}f, {2}f),\n";
}
