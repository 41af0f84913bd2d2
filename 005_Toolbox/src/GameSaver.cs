/*
 * Static accessors that store the language, plus per-sound-group enable flags and volumes, in
 * PlayerPrefs.
 */
using UnityEngine;

public abstract class GameSaver {

	protected GameSaver() { }

	//-- Language

	public static Lokaki.LANGUAGES GetLanguage() {
		// The string "null" marks a missing key, so a missing key falls back to the system
		// language. A stored name that is not an enum member gives English.
		string sLanguage = PlayerPrefs.GetString("Language", "null");
		if(sLanguage.Equals("null")) {
			return Lokaki.GetSystemLanguage();
		}
		else {
			Lokaki.LANGUAGES eLanguage;
			if(System.Enum.IsDefined(typeof(Lokaki.LANGUAGES), sLanguage)) {
				eLanguage = (Lokaki.LANGUAGES)System.Enum.Parse(typeof(Lokaki.LANGUAGES), sLanguage);
			}
			else {
				eLanguage = Lokaki.LANGUAGES.English;
			}
			return eLanguage;
		}
	}

	public static void SetLanguage(Lokaki.LANGUAGES newLanguage) {
		PlayerPrefs.SetString("Language", newLanguage.ToString());
	}

	//-- Sound

	protected static string GetSoundGroupKey(SOUND_GROUP eSoundGroup) {
		string sKey = null;

		switch(eSoundGroup) {
			case SOUND_GROUP.Master:
				sKey = "MasterSound";
				break;
			case SOUND_GROUP.Music:
				sKey = "Music";
				break;
			case SOUND_GROUP.Sfx:
				sKey = "SoundSFX";
				break;
			default:
				sKey = null;
			break;
		}

		// Groups other than Master, Music and Sfx get a generated key: "GameSound." followed by
		// the enum name.
		if(sKey == null) {
			sKey = "GameSound." + eSoundGroup.ToString();
		}

		return sKey;
	}

	public static void SetSoundGroupEnabled(SOUND_GROUP eSoundGroup, bool bEnabled) {
		int iEnabled = bEnabled ? 1 : 0;

		// A value under the bare key takes priority. Otherwise the flag lives under the key plus
		// ".Enabled", so Music with no "Music" key uses "Music.Enabled".
		if(PlayerPrefs.HasKey(GetSoundGroupKey(eSoundGroup))) {
			PlayerPrefs.SetInt(GetSoundGroupKey(eSoundGroup), iEnabled);
		}
		else {
			string sKey = GetSoundGroupKey(eSoundGroup) + ".Enabled";
			PlayerPrefs.SetInt(sKey, iEnabled);
		}
	}

	public static bool IsSoundGroupEnabled(SOUND_GROUP eSoundGroup, bool bDefault = false) {
		if(PlayerPrefs.HasKey(GetSoundGroupKey(eSoundGroup))) {
			return PlayerPrefs.GetInt(GetSoundGroupKey(eSoundGroup)) == 1;
		}
		else {
			int iEnabled = bDefault ? 1 : 0;
			string sKey = GetSoundGroupKey(eSoundGroup) + ".Enabled";
			// Only a stored value of 1 counts as enabled. When the key is missing, bDefault is
			// turned into 1 or 0.
			return PlayerPrefs.GetInt(sKey, iEnabled) == 1;
		}
	}

	public static void SetSoundGroupVolume(SOUND_GROUP eSoundGroup, float fVolume) {
		// Volume keys add ".Volume", so Sfx uses "SoundSFX.Volume". Reads return fDefault, which
		// is 1, when the key is unset.
		string sKey = GetSoundGroupKey(eSoundGroup) + ".Volume";
		PlayerPrefs.SetFloat(sKey, fVolume);
	}

	public static float GetSoundGroupVolume(SOUND_GROUP eSoundGroup, float fDefault = 1f) {
		string sKey = GetSoundGroupKey(eSoundGroup) + ".Volume";
		return PlayerPrefs.GetFloat(sKey, fDefault);
	}
}
