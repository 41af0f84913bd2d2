/*
 * Adds setup and a line-of-sight test to the unit base: Awake caches the rigidbody and a Seeker,
 * and Initialize clears the free-move flags.
 */
using UnityEngine;

public class BaseAIPath : BaseUnity {

	[Header("BaseAIPath")]
	public bool m_bIsUnity;
	[SerializeField] protected bool m_IsInFreeMove;
	public Seeker m_pSeeker;
	public Rigidbody m_pRigid;

	private float m_fSelepVelocity = 0.4f;
	private Vector3 m_pLastDir;
	private Vector3 dir;

	protected Vector3 targetPoint;
	private Vector3 targetDirection;

	protected bool m_bTargetOnlyUnity;

	override protected void Awake ()
	{
		m_pRigid = rigidbody;
		base.Awake ();
		if (m_pSeeker == null)
		{
			m_pSeeker = GetComponent<Seeker> ();
		}
	}
	
	public override void Initialize ()
	{
		base.Initialize ();
		m_bIsUnity = false;
		m_IsInFreeMove = false;
	}

	public override bool IsFlying ()
	{
		return base.IsFlying ();
	}

	public virtual bool CanSeeTarget (Vector3 pOrigin, Vector3 pDestination, int iMask = 0)
	{
		// Both points are raised one unit so the line runs above the ground, and any hit blocks
		// sight. The default mask 0 matches no layers, so with it the method returns true.
		pDestination += new Vector3 (0, 1, 0);
		pOrigin += new Vector3 (0, 1, 0);
		RaycastHit lHit;
		if (Physics.Linecast (pOrigin, pDestination, out lHit, iMask))
		{
			return false;
		}
		return true;
	}
}
