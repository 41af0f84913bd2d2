// Stand-in for the Unity engine (UnityEngine): Transform, the position, rotation and scale of an object and
// its place in the scene tree. Local values are stored; world values are worked out through the parents.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1,
	}

	public class Transform : Component, IEnumerable
	{
		#region Fields

		internal Transform m_pParent;
		internal readonly List<Transform> m_vChildren = new List<Transform>();
		private Vector3 m_vLocalPosition = Vector3.zero;
		private Quaternion m_qLocalRotation = Quaternion.identity;
		private Vector3 m_vLocalScale = Vector3.one;
		private bool m_bHasChanged = true;

		#endregion

		#region Local values

		public Vector3 localPosition
		{
			get { return m_vLocalPosition; }
			set { m_vLocalPosition = value; m_bHasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return m_qLocalRotation; }
			set { m_qLocalRotation = value; m_bHasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return m_vLocalScale; }
			set { m_vLocalScale = value; m_bHasChanged = true; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_qLocalRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public bool hasChanged
		{
			get { return m_bHasChanged; }
			set { m_bHasChanged = value; }
		}

		#endregion

		#region World values

		public Vector3 position
		{
			get { return m_pParent == null ? m_vLocalPosition : m_pParent.TransformPoint(m_vLocalPosition); }
			set { localPosition = m_pParent == null ? value : m_pParent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_pParent == null ? m_qLocalRotation : m_pParent.rotation * m_qLocalRotation; }
			set { localRotation = m_pParent == null ? value : Quaternion.Inverse(m_pParent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>
		/// World scale, as the product of the scales up the tree.
		/// </summary>
		public Vector3 lossyScale
		{
			// World scale here is only the per-axis product of the local scales up the tree, which
			// ignores any rotation. Unity reads lossyScale from the world matrix, so the two
			// differ under a rotated, non-uniformly scaled parent. For example, take a parent
			// scaled (2, 1, 1) with a child turned 90° about z: this stub gives (2, 1, 1), while
			// Unity gives about (1, 2, 1).
			get { return m_pParent == null ? m_vLocalScale : Vector3.Scale(m_pParent.lossyScale, m_vLocalScale); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 mLocal = Matrix4x4.TRS(m_vLocalPosition, m_qLocalRotation, m_vLocalScale);
				return m_pParent == null ? mLocal : m_pParent.localToWorldMatrix * mLocal;
			}
		}

		public Vector3 TransformPoint(Vector3 vPoint)
		{
			Vector3 vLocal = m_vLocalPosition + m_qLocalRotation * Vector3.Scale(m_vLocalScale, vPoint);
			return m_pParent == null ? vLocal : m_pParent.TransformPoint(vLocal);
		}

		public Vector3 TransformPoint(float fX, float fY, float fZ) { return TransformPoint(new Vector3(fX, fY, fZ)); }

		public Vector3 InverseTransformPoint(Vector3 vPoint)
		{
			Vector3 vInParent = m_pParent == null ? vPoint : m_pParent.InverseTransformPoint(vPoint);
			Vector3 v = Quaternion.Inverse(m_qLocalRotation) * (vInParent - m_vLocalPosition);
			return new Vector3(SafeDivide(v.x, m_vLocalScale.x), SafeDivide(v.y, m_vLocalScale.y), SafeDivide(v.z, m_vLocalScale.z));
		}

		private static float SafeDivide(float f, float fBy) { return fBy == 0f ? 0f : f / fBy; }

		public Vector3 TransformDirection(Vector3 vDirection) { return rotation * vDirection; }
		public Vector3 InverseTransformDirection(Vector3 vDirection) { return Quaternion.Inverse(rotation) * vDirection; }

		#endregion

		#region Moving

		public void Translate(Vector3 vTranslation) { Translate(vTranslation, Space.Self); }

		public void Translate(Vector3 vTranslation, Space eRelativeTo)
		{
			position += eRelativeTo == Space.World ? vTranslation : TransformDirection(vTranslation);
		}

		public void Translate(float fX, float fY, float fZ) { Translate(new Vector3(fX, fY, fZ), Space.Self); }
		public void Translate(float fX, float fY, float fZ, Space eRelativeTo) { Translate(new Vector3(fX, fY, fZ), eRelativeTo); }

		public void Translate(Vector3 vTranslation, Transform pRelativeTo)
		{
			position += pRelativeTo == null ? vTranslation : pRelativeTo.TransformDirection(vTranslation);
		}

		public void Rotate(Vector3 vEulerAngles) { Rotate(vEulerAngles, Space.Self); }

		public void Rotate(Vector3 vEulerAngles, Space eRelativeTo)
		{
			Quaternion q = Quaternion.Euler(vEulerAngles);
			if (eRelativeTo == Space.Self) localRotation = m_qLocalRotation * q;
			else rotation = q * rotation;
		}

		public void Rotate(float fX, float fY, float fZ) { Rotate(new Vector3(fX, fY, fZ), Space.Self); }
		public void Rotate(float fX, float fY, float fZ, Space eRelativeTo) { Rotate(new Vector3(fX, fY, fZ), eRelativeTo); }
		public void Rotate(Vector3 vAxis, float fAngle) { Rotate(vAxis, fAngle, Space.Self); }

		public void Rotate(Vector3 vAxis, float fAngle, Space eRelativeTo)
		{
			if (eRelativeTo == Space.Self) localRotation = m_qLocalRotation * Quaternion.AngleAxis(fAngle, vAxis);
			else rotation = Quaternion.AngleAxis(fAngle, vAxis) * rotation;
		}

		public void RotateAround(Vector3 vPoint, Vector3 vAxis, float fAngle)
		{
			Quaternion q = Quaternion.AngleAxis(fAngle, vAxis);
			position = vPoint + q * (position - vPoint);
			rotation = q * rotation;
		}

		/// <summary>
		/// Old form: turns around the axis through the object's own position.
		/// </summary>
		public void RotateAround(Vector3 vAxis, float fAngle) { RotateAround(position, vAxis, fAngle); }

		public void LookAt(Transform pTarget) { LookAt(pTarget.position, Vector3.up); }
		public void LookAt(Transform pTarget, Vector3 vWorldUp) { LookAt(pTarget.position, vWorldUp); }
		public void LookAt(Vector3 vWorldPosition) { LookAt(vWorldPosition, Vector3.up); }

		public void LookAt(Vector3 vWorldPosition, Vector3 vWorldUp)
		{
			Vector3 vForward = vWorldPosition - position;
			if (vForward.sqrMagnitude > 1E-10f) rotation = Quaternion.LookRotation(vForward, vWorldUp);
		}

		#endregion

		#region Tree

		public Transform parent
		{
			get { return m_pParent; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_pParent != null) t = t.m_pParent;
				return t;
			}
		}

		public void SetParent(Transform pParent) { SetParent(pParent, true); }

		/// <summary>
		/// Moves this object under pParent (null: to the root); with bWorldPositionStays the world
		/// position, rotation and scale are kept.
		/// </summary>
		public void SetParent(Transform pParent, bool bWorldPositionStays)
		{
			if (ReferenceEquals(pParent, m_pParent)) return;
			for (Transform t = pParent; t != null; t = t.m_pParent)
			{
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("Cannot make " + name + " a child of itself or of its own child.");
					return;
				}
			}
			Vector3 vPosition = position;
			Quaternion qRotation = rotation;
			Vector3 vScale = lossyScale;
			if (m_pParent != null) m_pParent.m_vChildren.Remove(this);
			m_pParent = pParent;
			if (pParent != null) pParent.m_vChildren.Add(this);
			if (bWorldPositionStays)
			{
				position = vPosition;
				rotation = qRotation;
				Vector3 vParentScale = pParent == null ? Vector3.one : pParent.lossyScale;
				localScale = new Vector3(SafeDivide(vScale.x, vParentScale.x), SafeDivide(vScale.y, vParentScale.y), SafeDivide(vScale.z, vParentScale.z));
			}
			m_bHasChanged = true;
			EnginePlayer.RefreshActive(m_pGameObject);
		}

		public int childCount { get { return m_vChildren.Count; } }
		public int GetChildCount() { return m_vChildren.Count; }

		public Transform GetChild(int iIndex)
		{
			if (iIndex < 0 || iIndex >= m_vChildren.Count) throw new UnityException("Transform child out of bounds");
			return m_vChildren[iIndex];
		}

		/// <summary>
		/// The child with that name, or the object at that path below this one ("Child/Grandchild").
		/// </summary>
		public Transform Find(string sName)
		{
			Transform pCurrent = this;
			foreach (string sPart in sName.Split('/'))
			{
				if (sPart.Length == 0) continue;
				Transform pNext = null;
				foreach (Transform pChild in pCurrent.m_vChildren)
				{
					if (!pChild.m_bDestroyed && pChild.name == sPart) { pNext = pChild; break; }
				}
				if (pNext == null) return null;
				pCurrent = pNext;
			}
			return pCurrent;
		}

		public Transform FindChild(string sName) { return Find(sName); }

		public void DetachChildren()
		{
			foreach (Transform pChild in m_vChildren.ToArray()) pChild.SetParent(null, true);
		}

		/// <summary>
		/// Walks the children as they are now (a copy, so the loop may reparent or destroy them).
		/// </summary>
		public IEnumerator GetEnumerator() { return m_vChildren.ToArray().GetEnumerator(); }

		/// <summary>
		/// This transform and every transform below it, parents before children.
		/// </summary>
		internal List<Transform> DescendantsAndSelf()
		{
			List<Transform> vAll = new List<Transform>();
			vAll.Add(this);
			for (int i = 0; i < vAll.Count; i++) vAll.AddRange(vAll[i].m_vChildren);
			return vAll;
		}

		#endregion

		/// <summary>
		/// Copies the local values of another transform (used by Instantiate).
		/// </summary>
		internal void CopyLocalFrom(Transform pOther)
		{
			m_vLocalPosition = pOther.m_vLocalPosition;
			m_qLocalRotation = pOther.m_qLocalRotation;
			m_vLocalScale = pOther.m_vLocalScale;
		}
	}
}
