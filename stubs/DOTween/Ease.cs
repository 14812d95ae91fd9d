// Replacement for DOTween's Ease enum and ease curves (DG.Tweening), computed from the standard easing formulas.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InOutSine,
        OutQuad,
        InQuart, OutQuart
    }

    static class EaseCurves
    {
        // Eased fraction of t in [0, 1]; 0 and 1 map exactly to 0 and 1.
        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0)
            {
                return 0;
            }
            if (t >= 1)
            {
                return 1;
            }
            double x = t;
            switch (ease)
            {
                case Ease.InOutSine: return (float)((1 - Math.Cos(x * Math.PI)) / 2);
                case Ease.OutQuad: return Out(x, 2);
                case Ease.InQuart: return In(x, 4);
                case Ease.OutQuart: return Out(x, 4);
                default: return t;
            }
        }

        static float In(double x, int n)
        {
            return (float)Math.Pow(x, n);
        }

        static float Out(double x, int n)
        {
            return (float)(1 - Math.Pow(1 - x, n));
        }
    }
}
