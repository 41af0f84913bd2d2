// Stand-in for the iTween animation library (`iTween`: Hash, ValueTo, MoveTo, ScaleTo, RotateAdd, FadeTo,
// Stop, EaseType). Each call adds an iTween component to the target GameObject; its Update moves the value
// over the engine loop's time (after the optional delay) with the chosen easing, sends "onupdate" with
// the current value, and at the end sends "oncomplete" and removes itself.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	#region Public API

	public enum EaseType
	{
		easeInCirc,
		easeOutCirc,
		easeOutExpo,
		easeInBack
	}

	/// <summary>A Hashtable of the argument pairs (name, value, name, value…).</summary>
	public static Hashtable Hash(params object[] args)
	{
		Hashtable pTable = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			pTable[args[i]] = args[i + 1];
		}
		return pTable;
	}

	/// <summary>Tweens a float from "from" to "to", sending each value to "onupdate".</summary>
	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, args, TweenType.Value);
	}

	/// <summary>Moves the target to "position".</summary>
	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, TweenType.Move);
	}

	/// <summary>Scales the target to the given local scale.</summary>
	public static void ScaleTo(GameObject target, Vector3 scale, float time)
	{
		Launch(target, Hash("scale", scale, "time", time), TweenType.Scale);
	}

	/// <summary>Adds the given euler angles to the target's rotation.</summary>
	public static void RotateAdd(GameObject target, Vector3 amount, float time)
	{
		Launch(target, Hash("amount", amount, "time", time), TweenType.RotateAdd);
	}

	/// <summary>Fades the alpha of the target's renderers (children included) to the given value.</summary>
	public static void FadeTo(GameObject target, float alpha, float time)
	{
		Launch(target, Hash("alpha", alpha, "time", time), TweenType.Fade);
	}

	/// <summary>Stops every tween running on the target, leaving its values where they are.</summary>
	public static void Stop(GameObject target)
	{
		foreach (iTween pTween in target.GetComponents<iTween>())
		{
			Destroy(pTween);
		}
	}

	#endregion

	#region Tween

	private enum TweenType
	{
		Value,
		Move,
		Scale,
		RotateAdd,
		Fade
	}

	private const float DEFAULT_TIME = 1f;

	private TweenType m_eType;
	private Hashtable m_pArgs;
	private EaseType m_eEase = EaseType.easeOutExpo;
	private float m_fTime;
	private float m_fDelay;
	private float m_fElapsed;
	private bool m_bStarted;

	private float m_fFrom;
	private float m_fTo;
	private Vector3 m_vFrom;
	private Vector3 m_vTo;
	private Renderer[] m_vRenderers;
	private float[] m_vFromAlpha;

	private static void Launch(GameObject target, Hashtable args, TweenType eType)
	{
		iTween pTween = target.AddComponent<iTween>();
		pTween.m_eType = eType;
		pTween.m_pArgs = args;
		pTween.m_fTime = args.Contains("time") ? Convert.ToSingle(args["time"]) : DEFAULT_TIME;
		pTween.m_fDelay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		if (args.Contains("easetype"))
		{
			pTween.m_eEase = (EaseType)args["easetype"];
		}
	}

	/// <summary>Reads the start values when the tween begins (after its delay).</summary>
	private void Begin()
	{
		m_bStarted = true;
		switch (m_eType)
		{
			case TweenType.Value:
				m_fFrom = Convert.ToSingle(m_pArgs["from"]);
				m_fTo = Convert.ToSingle(m_pArgs["to"]);
				break;
			case TweenType.Move:
				m_vFrom = transform.position;
				m_vTo = (Vector3)m_pArgs["position"];
				break;
			case TweenType.Scale:
				m_vFrom = transform.localScale;
				m_vTo = (Vector3)m_pArgs["scale"];
				break;
			case TweenType.RotateAdd:
				m_vFrom = transform.eulerAngles;
				m_vTo = m_vFrom + (Vector3)m_pArgs["amount"];
				break;
			case TweenType.Fade:
				m_fTo = Convert.ToSingle(m_pArgs["alpha"]);
				m_vRenderers = GetComponentsInChildren<Renderer>();
				m_vFromAlpha = new float[m_vRenderers.Length];
				for (int i = 0; i < m_vRenderers.Length; i++)
				{
					m_vFromAlpha[i] = m_vRenderers[i].material.color.a;
				}
				break;
		}
	}

	void Update()
	{
		if (m_fDelay > 0f)
		{
			m_fDelay -= Time.deltaTime;
			return;
		}
		if (!m_bStarted)
		{
			Begin();
		}

		m_fElapsed += Time.deltaTime;
		float t = m_fTime > 0f ? Mathf.Clamp01(m_fElapsed / m_fTime) : 1f;
		Apply(Ease(m_eEase, t));

		if (t >= 1f)
		{
			Complete();
		}
	}

	private void Apply(float k)
	{
		switch (m_eType)
		{
			case TweenType.Value:
				float fValue = m_fFrom + (m_fTo - m_fFrom) * k;
				if (m_pArgs.Contains("onupdate"))
				{
					GameObject pTarget = m_pArgs.Contains("onupdatetarget") ? (GameObject)m_pArgs["onupdatetarget"] : gameObject;
					pTarget.SendMessage((string)m_pArgs["onupdate"], fValue, SendMessageOptions.DontRequireReceiver);
				}
				break;
			case TweenType.Move:
				transform.position = m_vFrom + (m_vTo - m_vFrom) * k;
				break;
			case TweenType.Scale:
				transform.localScale = m_vFrom + (m_vTo - m_vFrom) * k;
				break;
			case TweenType.RotateAdd:
				transform.eulerAngles = m_vFrom + (m_vTo - m_vFrom) * k;
				break;
			case TweenType.Fade:
				for (int i = 0; i < m_vRenderers.Length; i++)
				{
					if (m_vRenderers[i] == null)
					{
						continue;
					}
					Color pColor = m_vRenderers[i].material.color;
					pColor.a = m_vFromAlpha[i] + (m_fTo - m_vFromAlpha[i]) * k;
					m_vRenderers[i].material.color = pColor;
				}
				break;
		}
	}

	private void Complete()
	{
		Destroy(this);
		if (m_pArgs.Contains("oncomplete"))
		{
			GameObject pTarget = m_pArgs.Contains("oncompletetarget") ? (GameObject)m_pArgs["oncompletetarget"] : gameObject;
			if (m_pArgs.Contains("oncompleteparams"))
			{
				pTarget.SendMessage((string)m_pArgs["oncomplete"], m_pArgs["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				pTarget.SendMessage((string)m_pArgs["oncomplete"], SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>The eased progress (0 to 1, overshooting for "back") at time t (0 to 1).</summary>
	private static float Ease(EaseType eEase, float t)
	{
		switch (eEase)
		{
			case EaseType.easeInCirc:
				return 1f - Mathf.Sqrt(1f - t * t);
			case EaseType.easeOutCirc:
				return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
			case EaseType.easeInBack:
				const float s = 1.70158f;
				return t * t * ((s + 1f) * t - s);
			default:
				return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
		}
	}

	#endregion
}
