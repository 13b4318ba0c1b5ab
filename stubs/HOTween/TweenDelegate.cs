// Stands in for HOTween's TweenDelegate (Holoville.HOTween.Core): the callback types tweens call.
namespace Holoville.HOTween.Core
{
    public class TweenDelegate
    {
        public delegate void TweenCallback();
    }
}
