/*
 * Downloads an audio clip for an AudioSource's GameObject, puts it into that source, and can play
 * it through VelsaniaSound in the chosen sound group. A load deactivates the target when it
 * starts. When the load finishes, the target gets an active state derived from its parent, then
 * the clip is assigned, then the callback runs. The 3D, streaming and AudioType settings only
 * change how GetWWWValue decodes the response.
 */
using UnityEngine;

public class AudioToDownload : GameObjectToDownloadBase {

	private const bool DEFAULT_3D = false;
	private const bool DEFAULT_STREAM = false;
	
	protected AudioType? m_AudioType;
	protected bool m_bIs3D;
	protected bool m_bIsStream;
	protected bool m_bPlayWhenDone;
	protected bool m_bWasActive;

	protected SOUND_GROUP m_SoundGroup = SOUND_GROUP.Sfx;

	public AudioToDownload(AudioSource target,
						   string sUrl,
						   UtilityWWW.Callback callback = null,
						   object defaultValue = null,
						   bool b3D = DEFAULT_3D,
						   bool bStream = DEFAULT_STREAM,
						   AudioType? audioType = null,
						   bool bPlayWhenDone = false)
	: base(target.gameObject, sUrl, callback, defaultValue) {
		// The base constructor has already applied the default value by now, while m_bPlayWhenDone
		// was still false, so a default clip is assigned but not auto-played.
		SetAudioFormat(b3D, bStream, audioType);
		SetPlayWhenDone(bPlayWhenDone);
	}

	public AudioToDownload(AudioSource target,
						   string sUrl,
						   SOUND_GROUP soundGroup,
						   UtilityWWW.Callback callback,
						   object defaultValue)
	: base(target.gameObject, sUrl, callback, defaultValue) {
		// This overload skips SetAudioFormat, which leaves the clip 2D, non-streamed and with no
		// explicit AudioType, and it turns on play-when-done.
		m_SoundGroup = soundGroup;
		SetPlayWhenDone(true);
	}

	public AudioToDownload(AudioSource target, string sUrl, SOUND_GROUP soundGroup, UtilityWWW.Callback callback)
		: this(target, sUrl, soundGroup, callback, null) {
	}

	public AudioToDownload(AudioSource target, string sUrl, SOUND_GROUP soundGroup)
		: this(target, sUrl, soundGroup, null, null) {
	}

	public override object GetWWWValue(WWW wwwObject) {
		if(m_AudioType != null) {
			return wwwObject.GetAudioClip(m_bIs3D, m_bIsStream, m_AudioType.Value);
		}
		else {
			return wwwObject.GetAudioClip(m_bIs3D, m_bIsStream);
		}
	}

	public override bool IsLoadable() {
		if(base.IsLoadable()) {
			return (m_Target.gameObject.audio != null);
		}
		else {
			return false;
		}
	}

	public override void OnLoadStart() {
		base.OnLoadStart();
		// The earlier active flag is saved so that OnLoadDone can restore it when the target has
		// no parent.
		m_bWasActive = m_Target.gameObject.active;
		m_Target.gameObject.active = false;
	}

	public override void OnLoadDone(object obj) {
		base.OnLoadDone(obj);
		if(IsLoadable()) {
			Transform tParent = m_Target.transform.parent;
			// The active state is rebuilt rather than copied back. With a parent, the target
			// follows the parent's active flag, so an inactive parent keeps it off even if it was
			// active before. Without a parent, it returns to the value saved in OnLoadStart.
			bool bPrevActive = false;
			if(tParent != null && tParent.gameObject.active == true) bPrevActive = true;
			else if(m_bWasActive == true && tParent == null) bPrevActive = true;

			m_Target.gameObject.active = bPrevActive;
		}
		// Reactivation has to come first, because ApplyContentValue only plays the clip when the
		// target is active.
		ApplyContentValue(obj);
		ExecuteCallback();
	}

	public override void OnLoadError(string sError) {
		base.OnLoadError(sError);
	}

	public override void ApplyContentValue(object value) {
		AudioClip clip;
		if(value != null && (value is AudioClip) && IsLoadable()) {
			clip = (AudioClip)value;
			m_Target.audio.clip = clip;

			if(m_bPlayWhenDone && m_Target.gameObject.active == true) {
				VelsaniaSound.Play(m_Target.audio, m_SoundGroup, false);
			}
		}
	}

	public void SetSoundGroup(SOUND_GROUP soundGroup) {
		m_SoundGroup = soundGroup;
	}

	public void SetAudioFormat(bool b3D = DEFAULT_3D, bool bStream = DEFAULT_STREAM, AudioType? audioType = null) {
		Set3D(b3D);
		SetStream(bStream);
		if(audioType != null) {
			SetAutioType(audioType.Value);
		}
	}

	public void Set3D(bool b3D) {
		m_bIs3D = b3D;
	}

	public void SetStream(bool bStream) {
		m_bIsStream = bStream;
	}

	public void SetAutioType(AudioType audioType) {
		m_AudioType = audioType;
	}

	public void SetPlayWhenDone(bool bPlayWhenDone) {
		m_bPlayWhenDone = bPlayWhenDone;
	}
}
