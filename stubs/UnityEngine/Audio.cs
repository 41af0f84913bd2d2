// Stand-in for the Unity engine (UnityEngine): audio sources, clips and the listener. Nothing is heard: a
// source is "playing" for its clip's length (or until stopped when it loops).
using System;
using System.Text;

namespace UnityEngine
{
	public enum AudioType
	{
		UNKNOWN = 0,
		MPEG = 13,
		OGGVORBIS = 14,
		WAV = 20,
	}

	public sealed class AudioClip : Object
	{
		public float length { get; private set; }
		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;

		/// <summary>
		/// The blank clip that stands for a missing sound.
		/// </summary>
		internal static AudioClip Blank(string sName)
		{
			AudioClip pClip = new AudioClip();
			pClip.name = sName;
			return pClip;
		}

		/// <summary>
		/// A clip from file data; the length is read from a WAV header (other formats: unknown, 0).
		/// </summary>
		internal static AudioClip FromFile(string sName, byte[] vData)
		{
			AudioClip pClip = Blank(sName);
			if (vData != null && vData.Length >= 44 && Encoding.ASCII.GetString(vData, 0, 4) == "RIFF" && Encoding.ASCII.GetString(vData, 8, 4) == "WAVE")
			{
				int iPos = 12;
				int iByteRate = 0, iBlockAlign = 1;
				while (iPos + 8 <= vData.Length)
				{
					string sChunk = Encoding.ASCII.GetString(vData, iPos, 4);
					int iSize = BitConverter.ToInt32(vData, iPos + 4);
					if (sChunk == "fmt " && iPos + 24 <= vData.Length)
					{
						pClip.channels = BitConverter.ToInt16(vData, iPos + 10);
						pClip.frequency = BitConverter.ToInt32(vData, iPos + 12);
						iByteRate = BitConverter.ToInt32(vData, iPos + 16);
						iBlockAlign = Math.Max(1, (int)BitConverter.ToInt16(vData, iPos + 20));
					}
					else if (sChunk == "data" && iByteRate > 0)
					{
						pClip.length = (float)iSize / iByteRate;
						pClip.samples = iSize / iBlockAlign;
						break;
					}
					if (iSize < 0) break;
					iPos += 8 + iSize + (iSize & 1);
				}
			}
			return pClip;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		private bool m_bPlaying;
		private float m_fStartTime;

		public AudioClip clip { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;

		public bool isPlaying
		{
			get
			{
				if (!m_bPlaying || clip == null) return false;
				return loop || Time.time - m_fStartTime < clip.length;
			}
		}

		public float time
		{
			get { return m_bPlaying ? Time.time - m_fStartTime : 0f; }
			set { m_fStartTime = Time.time - value; }
		}

		public void Play()
		{
			m_bPlaying = true;
			m_fStartTime = Time.time;
		}

		public void Play(ulong uDelay) { Play(); }

		public void Stop() { m_bPlaying = false; }
		public void Pause() { m_bPlaying = false; }
		public void PlayOneShot(AudioClip pClip) { }
		public void PlayOneShot(AudioClip pClip, float fVolumeScale) { }
	}

	public sealed class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
		public static float volume { get; set; } = 1f;
	}
}
