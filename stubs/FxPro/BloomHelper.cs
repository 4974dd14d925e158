// Stand-in for FxPro's bloom (FxProNS.BloomHelper): the bloom material, whose values are held and
// not rendered.
using UnityEngine;

namespace FxProNS {
	public static class BloomHelper {
		public static Material Mat { get; } = new Material();
	}
}
