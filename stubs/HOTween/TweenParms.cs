// Stands in for HOTween's TweenParms (Holoville.HOTween): what a tween changes, its ease and its end callback.
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
    public class TweenParms
    {
        internal struct PropParm { public string name; public object value; }

        internal readonly List<PropParm> props = new List<PropParm>();
        internal EaseType ease = EaseType.EaseOutQuad;
        internal TweenDelegate.TweenCallback onComplete;

        // The scripts tween to absolute values only (isRelative is always false).
        public TweenParms Prop(string propName, object endValue, bool isRelative = false)
        {
            props.Add(new PropParm { name = propName, value = endValue });
            return this;
        }

        public TweenParms Ease(EaseType easeType)
        {
            ease = easeType;
            return this;
        }

        public TweenParms OnComplete(TweenDelegate.TweenCallback function)
        {
            onComplete = function;
            return this;
        }
    }
}
