using System;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// Tolerant comparisons of floating-point values.
    /// </summary>
    public static class Comparisons
    {
        /// <summary>
        /// True when a and b differ by at most epsilon (equal infinities included); false when either is NaN.
        /// </summary>
        public static bool Compare(this double a, double b, double epsilon = 1e-6)
        {
            return a == b || Math.Abs(a - b) <= epsilon;
        }
    }
}
