// Replacement for DOTween's Ease enum and ease curves (DG.Tweening), computed from the standard easing formulas.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    static class EaseCurves
    {
        const double Back = 1.70158, BackInOut = Back * 1.525;
        const double Elastic = 2 * Math.PI / 3, ElasticInOut = 2 * Math.PI / 4.5;

        // Eased fraction of t in [0, 1]; 0 and 1 map exactly to 0 and 1. Unset counts as Linear.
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
                case Ease.InSine: return (float)(1 - Math.Cos(x * Math.PI / 2));
                case Ease.OutSine: return (float)Math.Sin(x * Math.PI / 2);
                case Ease.InOutSine: return (float)((1 - Math.Cos(x * Math.PI)) / 2);
                case Ease.InQuad: return In(x, 2);
                case Ease.OutQuad: return Out(x, 2);
                case Ease.InOutQuad: return InOut(x, 2);
                case Ease.InCubic: return In(x, 3);
                case Ease.OutCubic: return Out(x, 3);
                case Ease.InOutCubic: return InOut(x, 3);
                case Ease.InQuart: return In(x, 4);
                case Ease.OutQuart: return Out(x, 4);
                case Ease.InOutQuart: return InOut(x, 4);
                case Ease.InQuint: return In(x, 5);
                case Ease.OutQuint: return Out(x, 5);
                case Ease.InOutQuint: return InOut(x, 5);
                case Ease.InExpo: return (float)Math.Pow(2, 10 * x - 10);
                case Ease.OutExpo: return (float)(1 - Math.Pow(2, -10 * x));
                case Ease.InOutExpo: return (float)(x < 0.5 ? Math.Pow(2, 20 * x - 10) / 2 : (2 - Math.Pow(2, 10 - 20 * x)) / 2);
                case Ease.InCirc: return (float)(1 - Math.Sqrt(1 - x * x));
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (x - 1) * (x - 1));
                case Ease.InOutCirc: return (float)(x < 0.5 ? (1 - Math.Sqrt(1 - 4 * x * x)) / 2 : (1 + Math.Sqrt(1 - (2 - 2 * x) * (2 - 2 * x))) / 2);
                case Ease.InElastic: return (float)(-Math.Pow(2, 10 * x - 10) * Math.Sin((10 * x - 10.75) * Elastic));
                case Ease.OutElastic: return (float)(Math.Pow(2, -10 * x) * Math.Sin((10 * x - 0.75) * Elastic) + 1);
                case Ease.InOutElastic:
                    return (float)(x < 0.5
                        ? -Math.Pow(2, 20 * x - 10) * Math.Sin((20 * x - 11.125) * ElasticInOut) / 2
                        : Math.Pow(2, 10 - 20 * x) * Math.Sin((20 * x - 11.125) * ElasticInOut) / 2 + 1);
                case Ease.InBack: return (float)(x * x * ((Back + 1) * x - Back));
                case Ease.OutBack: return (float)(1 + (x - 1) * (x - 1) * ((Back + 1) * (x - 1) + Back));
                case Ease.InOutBack:
                    return (float)(x < 0.5
                        ? 2 * x * x * ((BackInOut + 1) * 2 * x - BackInOut)
                        : ((2 * x - 2) * (2 * x - 2) * ((BackInOut + 1) * (2 * x - 2) + BackInOut) + 2) / 2);
                case Ease.InBounce: return (float)(1 - Bounce(1 - x));
                case Ease.OutBounce: return (float)Bounce(x);
                case Ease.InOutBounce: return (float)(x < 0.5 ? (1 - Bounce(1 - 2 * x)) / 2 : (1 + Bounce(2 * x - 1)) / 2);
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

        static float InOut(double x, int n)
        {
            return (float)(x < 0.5 ? Math.Pow(2, n - 1) * Math.Pow(x, n) : 1 - Math.Pow(2 - 2 * x, n) / 2);
        }

        static double Bounce(double x)
        {
            const double n = 7.5625, d = 2.75;
            if (x < 1 / d)
            {
                return n * x * x;
            }
            if (x < 2 / d)
            {
                x -= 1.5 / d;
                return n * x * x + 0.75;
            }
            if (x < 2.5 / d)
            {
                x -= 2.25 / d;
                return n * x * x + 0.9375;
            }
            x -= 2.625 / d;
            return n * x * x + 0.984375;
        }
    }
}
