/*
 * Shows a scrolling credits list, built at start from a text resource, whose labels fade in and
 * out at the edges of a visible band. Beside it, a separate camera viewport shows unit objects
 * held in the units array, which drift vertically. Start runs the nested CreditsBuilder, which
 * parses the resource into divisions of names and creates a title label plus one label per name
 * under the credits root; Start then collects those labels for Update. OnWake fills the support
 * label and rewinds the scroll, AfterWake sets up the viewport camera and fits it to the frame
 * sprite, and Update auto-scrolls and fades the labels. FixedUpdate advances units and removes
 * them past a vertical bound, OnClose destroys the remaining ones, and OnDestroy tears down the
 * model parent and the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreditsPopup : BeltaroFullPopup
{
	/// <summary>
	/// Values start at 1; the member names match the object-name constants below, which
	/// GetUnitSpeed compares against.
	/// </summary>
	private enum UnitType
	{
		BEETLE = 1,
		SPIDER,
		MOSQUITO,
		TATU_BALL,
		TICK,
		WORKER,
		DEFENDER_BOSS,
		DEFENDER_MINION,
		MAXIMUS,
		TEMPLAR,
		IRONLADY,
		GILGAMESH,
		THIEF,
		LADY_FIRE
	}

	/// <summary>
	/// Turns the credits text resource into label objects under the given root. It keeps the
	/// placement of the last division so each new one can go below or beside it.
	/// </summary>
	private class CreditsBuilder
	{
		private const string ASSET_PATH = "Credits/credits";

		private const string ATTR_DIVISION = ";_DIVISION";

		private const string ATTR_LINE = ";_LINE=";

		private const string ATTR_POSITION = ";_POSITION=";

		private const string ATTR_SIDE = ";_SIDE=";

		private const string ATTR_TEXT = ";_TEXT=";

		private Transform m_creditsRootObject;

		/// <summary>
		/// These hold the y position, name count and line number of the previously built division;
		/// BuildDivision reads them to place the next division and then overwrites them.
		/// </summary>
		private float lastDivisionYpos;

		private int lastDivisionLines;

		private int lastDivisionLinePos;

		private float creditsCharacterSize = 0.9f;

		private float distanceXOfCenter = 50f;

		private float distanceBetweenLabels = 10f;

		private float distanceBetweenParagraphs = 30f;

		public CreditsBuilder(float pCreditsCharacterSize, float pDistanceXOfCenter, float pDistanceBetweenLabels, float pDistanceBetweenParagraphs, Transform pCreditsRootObject)
		{
			this.creditsCharacterSize = pCreditsCharacterSize;
			this.distanceXOfCenter = pDistanceXOfCenter;
			this.distanceBetweenLabels = pDistanceBetweenLabels;
			this.distanceBetweenParagraphs = pDistanceBetweenParagraphs;
			this.m_creditsRootObject = pCreditsRootObject;
		}

		/// <summary>
		/// As the parsing reads it, each division starts with a header ';_DIVISION=title ;_LINE=n
		/// ;_SIDE=side' ending at a newline. One line per name follows, each starting right after
		/// the previous newline with ';_POSITION=p ;_TEXT=name'. A missing resource builds nothing.
		/// </summary>
		public void BuildCreditsLabels()
		{
			TextAsset textAsset = (TextAsset)Resources.Load("Credits/credits", typeof(TextAsset));
			if (textAsset != null)
			{
				string sCredits = textAsset.text;
				int iStart = 0;
				int iEnd = 0;
				string pDivision = string.Empty;
				string sLine = string.Empty;
				string sPosition = string.Empty;
				string pSide = string.Empty;
				string sName = string.Empty;
				// Both loops share this step budget: each test decrements it and passes while its
				// prior value is above 9, so from 999 there are at most 990 passes in all, which
				// bounds the parse on malformed text.
				int iStepsLeft = 999;
				while (iStepsLeft-- > 9)
				{
					iStart = sCredits.IndexOf(";_DIVISION", iStart);
					if (iStart == -1)
					{
						break;
					}
					iStart += ";_DIVISION".Length;
					iEnd = sCredits.IndexOf(";_LINE=", iStart);
					// Each field is cut out between two tags, stripped of '=' and trimmed, so
					// '=Team ' yields 'Team'.
					pDivision = sCredits.Substring(iStart, iEnd - iStart).Replace("=", string.Empty).Trim();
					iStart = sCredits.IndexOf(";_LINE=", iEnd) + ";_LINE=".Length;
					iEnd = sCredits.IndexOf(";_SIDE=", iStart);
					sLine = sCredits.Substring(iStart, iEnd - iStart).Replace("=", string.Empty).Trim();
					iStart = sCredits.IndexOf(";_SIDE=", iEnd) + ";_SIDE=".Length;
					iEnd = sCredits.IndexOf('\n', iStart);
					pSide = sCredits.Substring(iStart, iEnd - iStart).Replace("=", string.Empty).Trim();
					// Maps name to position text; Add throws if the same name appears twice in one
					// division.
					IDictionary<string, string> dicNames = new Dictionary<string, string>();
					while (iStepsLeft-- > 9)
					{
						// iEnd is the newline ending the previous line, so skipping it plus the
						// length of the position tag lands just after ';_POSITION='. A name line
						// must therefore begin with that tag directly after the newline.
						iStart = iEnd + ";_POSITION=".Length + 1;
						if (iStart > sCredits.Length)
						{
							iStart = sCredits.Length;
							break;
						}
						iEnd = sCredits.IndexOf(";_TEXT=", iStart);
						if (iEnd == -1)
						{
							break;
						}
						sPosition = sCredits.Substring(iStart, iEnd - iStart).Replace("=", string.Empty).Trim();
						iStart = sCredits.IndexOf(";_TEXT=", iEnd) + ";_TEXT=".Length;
						iEnd = sCredits.IndexOf('\n', iStart);
						// The last line may lack a newline; the name then runs to the end of the
						// text and the inner loop stops after adding it.
						if (iEnd == -1)
						{
							sName = sCredits.Substring(iStart).Replace("=", string.Empty).Trim();
						}
						else
						{
							sName = sCredits.Substring(iStart, iEnd - iStart).Replace("=", string.Empty).Trim();
						}
						dicNames.Add(sName, sPosition);
						if (iEnd == -1)
						{
							break;
						}
						// A new division header starting one or two characters after this newline
						// ends the current division; the extra character allows, for example, a
						// blank line between them.
						if (sCredits.IndexOf(";_DIVISION", iEnd) == iEnd + 1 || sCredits.IndexOf(";_DIVISION", iEnd) == iEnd + 2)
						{
							break;
						}
					}
					// int.Parse throws if the line value is not an integer.
					this.BuildDivision(pDivision, int.Parse(sLine), pSide, dicNames);
				}
			}
		}

		/// <summary>
		/// Creates one division object scaled by 10, so label offsets in its local space count ten
		/// times over in root space.
		/// </summary>
		private void BuildDivision(string pDivision, int pLine, string pSide, IDictionary<string, string> pNames)
		{
			GameObject pGoDivision = new GameObject(pDivision);
			pGoDivision.transform.parent = this.m_creditsRootObject;
			// 'left' moves the division to the negative side and 'middle' centres it, both
			// case-insensitively; any other side value keeps the positive offset.
			float fX = this.distanceXOfCenter;
			if (pSide.ToLower().Trim() == "left")
			{
				fX *= -1f;
			}
			else if (pSide.ToLower().Trim() == "middle")
			{
				fX = 0f;
			}
			float fY = 0f;
			// A division on a later line than the previous one goes below it. The drop is the
			// previous name count, plus ten times the label spacing per name (matching the tenfold
			// scale), plus the paragraph gap: previous y 0, 3 names, spacing 10 and gap 30 give 0
			// - (3 + 300 + 30) = -333. The same line reuses the previous y, putting divisions side
			// by side. The first division, while the stored line is still 0, starts at 0.
			if (this.lastDivisionLinePos != 0 && this.lastDivisionLinePos < pLine)
			{
				fY = this.lastDivisionYpos + -1f * ((float)this.lastDivisionLines + this.distanceBetweenLabels * 10f * (float)this.lastDivisionLines + this.distanceBetweenParagraphs);
			}
			else if (this.lastDivisionLinePos == pLine)
			{
				fY = this.lastDivisionYpos;
			}
			pGoDivision.transform.localPosition = new Vector3(fX, fY, 0f);
			pGoDivision.transform.localScale = new Vector3(10f, 10f, 10f);
			this.lastDivisionYpos = pGoDivision.transform.localPosition.y;
			this.lastDivisionLines = pNames.Count;
			this.lastDivisionLinePos = pLine;
			this.createLabel(pGoDivision, "Title", pDivision, new Vector3(0f, 0f, 0f), Color.yellow);
			// Each name sits at minus the spacing times its position, so placement comes from the
			// position value and not from the dictionary's enumeration order; ToFloat is given 0f
			// as its default.
			foreach (KeyValuePair<string, string> pName in pNames)
			{
				this.createLabel(pGoDivision, pName.Key + "-Label", pName.Key, new Vector3(0f, -1f * this.distanceBetweenLabels * pName.Value.ToFloat(0f), 0f), Color.white);
			}
		}

		/// <summary>
		/// Builds one label object on the GUI layer with a left-aligned, middle-anchored sprite
		/// text rendered by the GUI Camera. Alpha starts at 0 so Update fades the label in once it
		/// enters the visible band.
		/// </summary>
		private void createLabel(GameObject pGoDivision, string pGoName, string pText, Vector3 pPos, Color pColor)
		{
			GameObject pGoLabel = new GameObject(pGoName);
			pGoLabel.transform.parent = pGoDivision.transform;
			pGoLabel.transform.localPosition = pPos;
			pGoLabel.transform.localScale = new Vector3(1f, 1f, 1f);
			pGoLabel.layer = LayerMask.NameToLayer("GUI");
			SpriteText spriteText = pGoLabel.AddComponent<SpriteText>();
			spriteText.text = pText;
			spriteText.SetCharacterSize(this.creditsCharacterSize);
			spriteText.lineSpacing = 2.1f;
			spriteText.Anchor = SpriteText.Anchor_Pos.Middle_Center;
			spriteText.alignment = SpriteText.Alignment_Type.Left;
			spriteText.Color = pColor;
			spriteText.useLokakiText = false;
			spriteText.renderCamera = GameObject.Find("GUI Camera").GetComponent<Camera>();
			spriteText.SetColorAlpha(0f);
		}
	}

	/// <summary>
	/// Object names of the unit models; GetUnitSpeed compares names with '(Clone)' removed against
	/// these.
	/// </summary>
	private const string BEETLE = "_BeetleNew";

	private const string SPIDER = "_Spider";

	private const string MOSQUITO = "_MosquitoNew";

	private const string TATU_BALL = "_Tatu";

	private const string TICK = "_Tick";

	private const string WORKER = "_Worker";

	private const string DEFENDER_BOSS = "_DefenderBoss";

	private const string DEFENDER_MINION = "_DefenderMinion";

	private const string MAXIMUS = "_Maximus";

	private const string TEMPLAR = "_Templar";

	private const string IRONLADY = "_Anna_IronLady";

	private const string GILGAMESH = "_Maximus_Charger";

	private const string THIEF = "_Thief";

	private const string LADY_FIRE = "_Lady_Fire";

	/// <summary>
	/// Multiplies every unit's per-type speed in FixedUpdate.
	/// </summary>
	public float globalUnitSpeed = 1f;

	public int intervalToRespawn = 15;

	/// <summary>
	/// X of right-side units; FixedUpdate compares a beetle's x with it to decide which side's
	/// slow-unit flag to clear.
	/// </summary>
	public float unitPosX = 100f;

	public float unitPosY = 200f;

	public float rotateXRightSideUnit = 30f;

	public float rotateXLeftSideUnit = -60f;

	/// <summary>
	/// Scales the viewport's x origin in SetViewPort.
	/// </summary>
	public float m_fRate = 1f;

	public float m_fCamFar = 800f;

	public float m_fCamFieldOfView = 25f;

	[SerializeField]
	public UIScrollList m_scrollList;

	public Transform m_creditsRootObject;

	[SerializeField]
	private Transform m_pSpawnPointWaypoint;

	[SerializeField]
	private Camera m_pViewPortCam;

	[SerializeField]
	protected Transform m_camRootObject;

	[SerializeField]
	private UISimpleSprite m_PortFrame;

	[SerializeField]
	private SpriteText m_GameVersionLabel;

	private SpriteText[] m_labels;

	private GameObject[] units;

	/// <summary>
	/// Layout values handed to CreditsBuilder; Start overwrites distanceBetweenLabels from the
	/// character size.
	/// </summary>
	public float creditsCharacterSize = 0.9f;

	public float distanceXOfCenter = 50f;

	public float distanceBetweenLabels = 10f;

	public float distanceBetweenParagraphs = 30f;

	/// <summary>
	/// Scroll speed in hundredths of the scroll position per second.
	/// </summary>
	public float scrollTextSpeed = 3f;

	/// <summary>
	/// Per-type speeds returned by GetUnitSpeed.
	/// </summary>
	[SerializeField]
	private float beetleSpeed = 0.4f;

	[SerializeField]
	private float spiderSpeed = 1f;

	[SerializeField]
	private float mosquitoSpeed = 1f;

	[SerializeField]
	private float tatuBallSpeed = 1f;

	[SerializeField]
	private float tickSpeed = 1f;

	[SerializeField]
	private float workerSpeed = 1f;

	[SerializeField]
	private float defenderBossSpeed = 1.7f;

	[SerializeField]
	private float defenderMinionSpeed = 1f;

	[SerializeField]
	private float maximusSpeed = 2.3f;

	[SerializeField]
	private float gilgameshSpeed = 1f;

	[SerializeField]
	private float templarSpeed = 2.3f;

	[SerializeField]
	private float ironLadySpeed = 2.3f;

	private float auxIntervalToRespawn;

	private Transform m_tModelParent;

	private Transform goMover;

	/// <summary>
	/// FixedUpdate sets these false when a beetle on that side leaves the area.
	/// </summary>
	private bool hasSlowUnitLeftSide;

	private bool hasSlowUnitRightSide;

	[SerializeField]
	private SpriteText m_lblSupportMail;

	/// <summary>
	/// Credit labels fade in inside this world-space y band and fade out outside it.
	/// </summary>
	private float limitTopPos = 70f;

	private float limitBottomPos = -120f;

	protected override Vector3 GetInitialSize()
	{
		return CommonDefs.Vector3AlmostZero;
	}

	public override Color GetShadowColor()
	{
		return new Color(0f, 0f, 0f, 0.6f);
	}

	protected override void Start()
	{
		base.Start();
		m_GameVersionLabel.Text = "Version v.1.3.7.3";
		units = new GameObject[10];
		// Computed before the builder is made, so the builder receives the derived spacing rather
		// than the inspector value.
		distanceBetweenLabels = (creditsCharacterSize + SpriteTextBase.GlobalCharacterExtraSize) * SpriteTextBase.GlobalCharacterFactorSize;
		CreditsBuilder creditsBuilder = new CreditsBuilder(creditsCharacterSize, distanceXOfCenter, distanceBetweenLabels, distanceBetweenParagraphs, m_creditsRootObject);
		// Must run before the label collection below so that m_labels includes every label it
		// creates.
		creditsBuilder.BuildCreditsLabels();
		m_labels = m_creditsRootObject.GetComponentsInChildren<SpriteText>();
		m_scrollList.AddItem(m_creditsRootObject.gameObject);
		goMover = GameObject.Find("Mover").GetComponent<Transform>();
		// A 'Mover' under the scroll list replaces the one found by global name search; if there
		// are several, the last one wins.
		Transform[] vTransforms = m_scrollList.GetComponentsInChildren<Transform>();
		foreach (Transform tChild in vTransforms)
		{
			if (tChild.gameObject.name == "Mover")
			{
				goMover = tChild;
			}
		}
		// The model parent sits under the spawn waypoint, at unit scale and zero local position,
		// outside this popup's hierarchy.
		GameObject pModelParent = new GameObject("Model Parent");
		m_tModelParent = pModelParent.GetComponent<Transform>();
		m_tModelParent.parent = m_pSpawnPointWaypoint;
		m_tModelParent.localScale = Vector3.one;
		m_tModelParent.localPosition = Vector3.zero;
		m_tModelParent.rotation = new Quaternion(0f, 0f, 0f, 0f);
	}

	protected override void OnWake()
	{
		base.OnWake();
		if (m_lblSupportMail != null)
		{
			// The support label takes localized text chosen by publisher; if that text contains
			// 'invalid' in any case, a fixed fallback address replaces it.
			if (WebServiceScript.GetInstance().Publisher == Defs.Publisher_e.Z2)
			{
				m_lblSupportMail.Text = Lokaki.GetText(1094);
				if (m_lblSupportMail.Text.ToLower().Contains("invalid"))
				{
					m_lblSupportMail.Text = "support@studio.example";
				}
			}
			else if (WebServiceScript.GetInstance().Publisher == Defs.Publisher_e.GB)
			{
				m_lblSupportMail.Text = Lokaki.GetText(1096);
				if (m_lblSupportMail.Text.ToLower().Contains("invalid"))
				{
					m_lblSupportMail.Text = "support@publisher.example";
				}
			}
			else
			{
				m_lblSupportMail.Text = Lokaki.GetText(1095);
				if (m_lblSupportMail.Text.ToLower().Contains("invalid"))
				{
					m_lblSupportMail.Text = "suporte@studio.example";
				}
			}
		}
		// Each wake rewinds the credits to their start.
		m_scrollList.ScrollListTo(0f);
	}

	protected override void AfterWake()
	{
		base.AfterWake();
		m_tModelParent.gameObject.SetActive(true);
		// Camera settings are reapplied on every wake before the viewport is fitted to the frame.
		m_pViewPortCam.camera.enabled = true;
		m_pViewPortCam.fieldOfView = m_fCamFieldOfView;
		m_pViewPortCam.far = m_fCamFar;
		m_pViewPortCam.transform.localPosition = new Vector3(0f, 0f, 750f);
		SetViewPort();
	}

	protected override void Update()
	{
		base.Update();
		if (IsOpen())
		{
			// Auto-scroll pauses while the user drags. With scrollTextSpeed 3 the position grows
			// by 0.03 per second, so reaching 1 from 0 takes about 33 seconds.
			if (!m_scrollList.IsDragging)
			{
				m_scrollList.ScrollPosition += Time.deltaTime * scrollTextSpeed / 100f;
			}
			for (int i = 0; i < m_labels.Length; i++)
			{
				float y = m_labels[i].transform.position.y;
				float a = m_labels[i].color.a;
				// Outside the band, a visible label loses 0.05 alpha per frame, or drops straight
				// to 0 once it is more than 5 units past the band. Inside, it gains 0.05 per frame
				// up to 1, so a full fade takes 20 frames.
				if ((y < limitBottomPos || y > limitTopPos) && a > 0f)
				{
					if (a > 0f)
					{
						if (y < limitBottomPos - 5f || y > limitTopPos + 5f)
						{
							m_labels[i].SetColorAlpha(0f);
						}
						float fAlpha = m_labels[i].color.a - 0.05f;
						if (fAlpha < 0f)
						{
							fAlpha = 0f;
						}
						m_labels[i].SetColorAlpha(fAlpha);
					}
				}
				else if (y > limitBottomPos && y < limitTopPos)
				{
					if (a < 1f)
					{
						float fAlpha = m_labels[i].color.a + 0.05f;
						if (fAlpha > 1f)
						{
							fAlpha = 1f;
						}
						m_labels[i].SetColorAlpha(fAlpha);
					}
				}
				else if (m_scrollList.ScrollPosition >= 1f && !m_scrollList.IsDragging)
				{
					m_scrollList.ScrollPosition = 0f;
				}
			}
		}
	}

	private void FixedUpdate()
	{
		if (units == null)
		{
			return;
		}
		for (int i = 0; i < units.Length; i++)
		{
			if (units[i] != null)
			{
				float x = units[i].transform.localPosition.x;
				float z = units[i].transform.localPosition.z;
				// Moves the unit along local forward, scaled by the global and per-type speed,
				// then restores x and z so only the local y changes.
				units[i].transform.Translate(globalUnitSpeed * Vector3.forward * GetUnitSpeed(units[i].name));
				Vector3 localPosition = units[i].transform.localPosition;
				localPosition.x = x;
				localPosition.z = z;
				units[i].transform.localPosition = localPosition;
				float y = units[i].transform.localPosition.y;
				// Past 250 in either direction the unit is destroyed. A beetle leaving frees its
				// side's slow-unit flag, with the side decided by whether its x equals unitPosX.
				if (y > 250f || y < -250f)
				{
					if (units[i].name == "_BeetleNew")
					{
						if (units[i].transform.localPosition.x == unitPosX)
						{
							hasSlowUnitRightSide = false;
						}
						else
						{
							hasSlowUnitLeftSide = false;
						}
					}
					UnityEngine.Object.Destroy(units[i]);
					units[i] = null;
				}
			}
		}
	}

	private GameObject GetPrefabPath(UnitType eType)
	{
		return null;
	}

	/// <summary>
	/// Strips the '(Clone)' suffix Unity adds to instantiated objects and returns the speed field
	/// for the matching name; names with no entry, such as _Thief and _Lady_Fire, get 1.
	/// </summary>
	private float GetUnitSpeed(string sType)
	{
		float result = 1f;
		sType = sType.Replace("(Clone)", string.Empty);
		if (sType != null)
		{
			if (sType == "_Maximus")
			{
				return maximusSpeed;
			}
			if (sType == "_Templar")
			{
				return templarSpeed;
			}
			if (sType == "_Anna_IronLady")
			{
				return ironLadySpeed;
			}
			if (sType == "_Maximus_Charger")
			{
				return gilgameshSpeed;
			}
			if (sType == "_BeetleNew")
			{
				return beetleSpeed;
			}
			if (sType == "_DefenderBoss")
			{
				return defenderBossSpeed;
			}
			if (sType == "_DefenderMinion")
			{
				return defenderMinionSpeed;
			}
			if (sType == "_MosquitoNew")
			{
				return mosquitoSpeed;
			}
			if (sType == "_Spider")
			{
				return spiderSpeed;
			}
			if (sType == "_Tatu")
			{
				return tatuBallSpeed;
			}
			if (sType == "_Tick")
			{
				return tickSpeed;
			}
			if (sType == "_Worker")
			{
				return workerSpeed;
			}
		}
		return result;
	}

	/// <summary>
	/// Fits the viewport camera to the screen rectangle of the frame sprite's renderer bounds.
	/// </summary>
	private void SetViewPort()
	{
		if (m_pViewPortCam == null)
		{
			return;
		}
		Rect pixelRect = default(Rect);
		float fScreenWidth = Screen.width;
		float fScreenHeight = Screen.height;
		float fAspect = fScreenWidth / fScreenHeight;
		Vector3 topLeft = UIManager.instance.rayCamera.WorldToScreenPoint(new Vector3(m_PortFrame.gameObject.GetComponent<Renderer>().bounds.min.x, m_PortFrame.gameObject.GetComponent<Renderer>().bounds.max.y, 0f));
		Vector3 bottomRight = UIManager.instance.rayCamera.WorldToScreenPoint(new Vector3(m_PortFrame.gameObject.GetComponent<Renderer>().bounds.max.x, m_PortFrame.gameObject.GetComponent<Renderer>().bounds.min.y, 0f));
		// Builds a top-left-origin rectangle from the frame's corners, projected through the UI
		// ray camera.
		Rect rect = new Rect(topLeft.x, (float)Screen.height - topLeft.y, bottomRight.x - topLeft.x - 3f, topLeft.y - bottomRight.y);
		pixelRect.x = rect.x * m_fRate + 2f;
		// Flips back to Unity's bottom-left origin with a 2-pixel inset. With topLeft.y 500,
		// bottomRight.y 100 and a 768-pixel-high screen, rect.y is 268 and the height is 400,
		// giving 768 - 400 - 268 + 2 = 102, which is bottomRight.y plus 2.
		pixelRect.y = fScreenHeight - rect.height - rect.y + 2f;
		pixelRect.width = rect.width - 2f;
		pixelRect.height = rect.height - 2f;
		m_pViewPortCam.pixelRect = pixelRect;
	}

	protected override void OnClose()
	{
		base.OnClose();
		SetOpen(!IsOpen());
		// Destroys the remaining units and nulls the array, so FixedUpdate returns early from then
		// on.
		if (units != null)
		{
			for (int i = 0; i < units.Length; i++)
			{
				if (units[i] != null)
				{
					UnityEngine.Object.Destroy(units[i]);
					units[i] = null;
				}
			}
		}
		units = null;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The model parent hangs under the spawn waypoint rather than under this object, so it is
		// destroyed here explicitly.
		UnityEngine.Object.Destroy(m_tModelParent.gameObject);
		m_scrollList.ClearList(true);
		m_scrollList = null;
		m_labels = null;
	}
}
