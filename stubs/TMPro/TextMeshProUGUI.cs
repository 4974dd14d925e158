// Stand-in for TextMeshPro's UI text (TMPro.TextMeshProUGUI): holds its text, colour and size and
// draws nothing.
using UnityEngine;

namespace TMPro {
	public class TextMeshProUGUI : MonoBehaviour {
		public string text { get; set; } = "";

		public Color color { get; set; } = Color.white;

		public float fontSize { get; set; } = 36f;
	}
}
