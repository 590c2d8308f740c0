// Stand-in for the Unity engine's Standard Assets: the SepiaTone camera effect; the renderer that tints the picture is not rebuilt.
namespace UnityStandardAssets.ImageEffects {
	public class SepiaTone : UnityEngine.MonoBehaviour {
		public float amount;
	}
}
