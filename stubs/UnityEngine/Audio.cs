// Stand-in for the Unity engine: audio clips and sources; a sound is a printed line, nothing is heard.
using System;
using System.Globalization;
using UnityEngine.Audio;

namespace UnityEngine {
	public class AudioClip : Object {
		public float length { get; private set; }

		/// <summary>
		/// channels and stream are ignored and no sample data exists; Unity's Create builds a clip
		/// with that channel count and streaming mode.
		/// </summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1, pitch = 1, spatialBlend, panStereo, time;
		public int priority = 128;
		public AudioMixerGroup outputAudioMixerGroup;
		public bool isPlaying { get; private set; }

		public void Play() {
			isPlaying = true;
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "sound {0} volume {1:0.00} pitch {2:0.00}", clip.name, volume, pitch));
		}

		internal void Advance() {
			if (!isPlaying) { return; }
			time += Time.unscaledDeltaTime * pitch;
			if (time >= clip.length) {
				isPlaying = false;
				time = 0;
			}
		}
	}

	public class AudioLowPassFilter : Behaviour {
		public float cutoffFrequency = 5000;
	}
}

namespace UnityEngine.Audio {
	public class AudioMixerGroup : Object {
	}
}
