// Stands in for HOTween's Tweener (Holoville.HOTween): one running tween of named fields/properties of a target.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
    public class Tweener
    {
        class Channel { public Func<object> get; public Action<object> set; public object from, to; }

        readonly object target;
        readonly float duration;
        readonly float timeScale = HOTween.defTimeScale;
        readonly TweenParms parms;
        readonly List<Channel> channels = new List<Channel>();
        float elapsed;

        internal Tweener(object target, float duration, TweenParms parms, bool from)
        {
            this.target = target;
            this.duration = duration;
            this.parms = parms;
            foreach (TweenParms.PropParm p in parms.props)
            {
                Channel c = Bind(target, p.name);
                object current = c.get();
                object other = ConvertTo(p.value, current.GetType());
                c.from = from ? other : current;
                c.to = from ? current : other;
                if (from) c.set(c.from);
                channels.Add(c);
            }
        }

        public void Kill()
        {
            HOTween.Remove(this);
        }

        internal void Step(float deltaTime)
        {
            if (target is UnityEngine.Object o && o == null) { Kill(); return; }
            elapsed += deltaTime * timeScale;
            bool done = elapsed >= duration;
            float eased = done ? 1 : Ease.Apply(parms.ease, elapsed / duration);
            foreach (Channel c in channels) c.set(done ? c.to : Lerp(c.from, c.to, eased));
            if (done)
            {
                Kill();
                if (parms.onComplete != null) parms.onComplete();
            }
        }

        static Channel Bind(object target, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, flags);
                if (p != null) return new Channel { get = () => p.GetValue(target), set = v => p.SetValue(target, v) };
                FieldInfo f = t.GetField(name, flags);
                if (f != null) return new Channel { get = () => f.GetValue(target), set = v => f.SetValue(target, v) };
            }
            throw new ArgumentException("HOTween: " + target.GetType().Name + " has no field or property " + name);
        }

        static object ConvertTo(object v, Type type)
        {
            if (v.GetType() == type) return v;
            if (type == typeof(Vector2) && v is Vector3 v3) return (Vector2)v3;
            if (type == typeof(Vector3) && v is Vector2 v2) return (Vector3)v2;
            return Convert.ChangeType(v, type);
        }

        // from + (to - from) * t, for the types the scripts tween.
        static object Lerp(object from, object to, float t)
        {
            switch (from)
            {
                case float a: { float b = (float)to; return a + (b - a) * t; }
                case int a: { int b = (int)to; return (int)Math.Round(a + (b - a) * (double)t); }
                case Vector2 a: { Vector2 b = (Vector2)to; return a + (b - a) * t; }
                case Vector3 a: { Vector3 b = (Vector3)to; return a + (b - a) * t; }
                case Quaternion a: { Quaternion b = (Quaternion)to; return Quaternion.SlerpUnclamped(a, b, t); }
            }
            throw new NotSupportedException("HOTween: cannot tween a " + from.GetType().Name);
        }
    }
}
