// Stands in for HOTween (Holoville.HOTween): starts tweens and runs them on every engine frame.
using System.Collections.Generic;
using UnityEngine;

namespace Holoville.HOTween
{
    public static class HOTween
    {
        public static float defTimeScale = 1f;

        static readonly List<Tweener> running = new List<Tweener>();

        static HOTween()
        {
            EngineLoop.FrameTick += Update;
        }

        public static Tweener To(object target, float duration, TweenParms parms)
        {
            return Start(new Tweener(target, duration, parms, false));
        }

        public static Tweener From(object target, float duration, TweenParms parms)
        {
            return Start(new Tweener(target, duration, parms, true));
        }

        static Tweener Start(Tweener tweener)
        {
            running.Add(tweener);
            return tweener;
        }

        internal static void Remove(Tweener tweener)
        {
            running.Remove(tweener);
        }

        static void Update()
        {
            foreach (Tweener t in running.ToArray())
                if (running.Contains(t)) t.Step(Time.deltaTime);
        }
    }
}
