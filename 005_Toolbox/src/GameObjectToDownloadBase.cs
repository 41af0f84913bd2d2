/*
 * Download base whose target is a GameObject; loading requires that target to be non-null.
 */
using UnityEngine;

public abstract class GameObjectToDownloadBase : ObjectToDownloadBase {

	protected GameObject m_Target;

	public GameObjectToDownloadBase(GameObject target, string sUrl, UtilityWWW.Callback callback, object defaultValue) {

		m_Target = target;
		m_sUrl = sUrl;
		m_Callback = callback;

		m_LoadState = UtilityWWW.LOAD_STATE.NotStarted;

		// This runs the subclass override before the subclass constructor body, while the subclass
		// settings still hold their defaults.
		ApplyContentValue(defaultValue);
	}

	public override object GetTarget() {
		return m_Target;
	}

	public override bool IsLoadable() {
		return base.IsLoadable() && (m_Target != null);
	}
}
