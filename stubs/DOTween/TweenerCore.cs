// Stand-in for the DOTween tweening plug-in (DG.Tweening.Core, .Plugins, .Plugins.Options): the value tweener, its getter/setter delegates and the value interpolations.
using System;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // Moves a value from its start (read when the tween starts) to its end value.
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        readonly DOGetter<T2> getter;
        readonly DOSetter<T2> setter;
        readonly Func<T2, T2, float, T2> lerp;
        internal T2 startValue;
        internal T2 endValue;
        bool isFrom;

        internal TweenerCore(DOGetter<T2> getter, DOSetter<T2> setter, T2 endValue, Func<T2, T2, float, T2> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.lerp = lerp;
        }

        internal override void SetFrom()
        {
            T2 from = endValue;
            endValue = getter();
            startValue = from;
            isFrom = true;
            setter(from);
        }

        internal override void Startup()
        {
            if (!isFrom)
                startValue = getter();
        }

        internal override void Apply(int loop, float pos, bool innerCallbacks)
        {
            setter(lerp(startValue, endValue, EaseAt(pos)));
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }

    public struct QuaternionOptions
    {
    }

    public struct StringOptions
    {
    }

    public struct NoOptions
    {
    }
}

namespace DG.Tweening.Plugins
{
    // How each kind of value lies between its start and end at the eased fraction t.
    public static class ValuePlugins
    {
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        public static double Lerp(double a, double b, float t)
        {
            return a + (b - a) * t;
        }

        public static int Lerp(int a, int b, float t)
        {
            return (int)Math.Round(a + (b - a) * (double)t);
        }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t));
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));
        }

        public static Color Lerp(Color a, Color b, float t)
        {
            return new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));
        }

        // Euler angles along the shortest way round on each axis.
        public static Vector3 LerpAngles(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + Delta(a.x, b.x) * t, a.y + Delta(a.y, b.y) * t, a.z + Delta(a.z, b.z) * t);
        }

        static float Delta(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f)
                d -= 360f;
            if (d < -180f)
                d += 360f;
            return d;
        }

        // The end text is written over the start text from its first character on, while the
        // length goes from the start text's to the end text's.
        public static string Lerp(string a, string b, float t)
        {
            a = a ?? "";
            b = b ?? "";
            int n = Math.Clamp((int)Math.Round(b.Length * t), 0, b.Length);
            int length = Math.Min(a.Length, (int)Math.Round(a.Length + (b.Length - a.Length) * t));
            return b.Substring(0, n) + (length > n ? a.Substring(n, length - n) : "");
        }
    }
}
