// Stand-in for the Unity engine's UI, audio mixer and social platform modules: UnityEngine.UI
// (Image, GraphicRaycaster), UnityEngine.Audio (AudioMixer, AudioMixerGroup) and the
// UnityEngine.SocialPlatforms namespace. They hold their values and do nothing else.
using System.Collections.Generic;

namespace UnityEngine.UI {
	public class Image : MonoBehaviour {
		public Sprite sprite { get; set; }
	}

	public class GraphicRaycaster : MonoBehaviour {
	}
}

namespace UnityEngine.Audio {
	public class AudioMixer : Object {
		readonly Dictionary<string, float> values = new Dictionary<string, float>();

		public bool SetFloat(string name, float value) {
			values[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value) {
			return values.TryGetValue(name, out value);
		}
	}

	public class AudioMixerGroup : Object {
		public AudioMixer audioMixer { get; set; }
	}
}

namespace UnityEngine.SocialPlatforms {
	public enum UserScope { Global, FriendsOnly }
}
