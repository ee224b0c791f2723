// Stand-in for DOTween's plugin options namespace (DG.Tweening.Plugins.Options), imported by src/.
namespace DG.Tweening.Plugins.Options {
	// Float tween options; the float tweens here do not snap.
	public struct FloatOptions {}
}
