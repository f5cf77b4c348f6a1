using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// Descriptive statistics; too few values give NaN instead of an exception.
    /// </summary>
    public static class Statistics
    {
        /// <summary>
        /// Arithmetic mean; NaN when there are no values.
        /// </summary>
        public static double Average(double[] values)
        {
            if (values == null || values.Length == 0)
            {
                return double.NaN;
            }

            double sum = 0;
            foreach (double v in values)
            {
                sum += v;
            }

            return sum / values.Length;
        }

        /// <summary>
        /// Sample standard deviation (n - 1 in the denominator); NaN for fewer than two values.
        /// </summary>
        public static double StandardDeviation(List<double> values)
        {
            if (values == null || values.Count < 2)
            {
                return double.NaN;
            }

            double[] array = values.ToArray();
            return Math.Sqrt(ComputeTotalSumOfSquares(array) / (array.Length - 1));
        }

        /// <summary>
        /// Relative standard deviation (coefficient of variation) in percent, 100·SD/mean; NaN for fewer than two values or a zero mean.
        /// </summary>
        public static double RSD(List<double> values)
        {
            if (values == null || values.Count < 2)
            {
                return double.NaN;
            }

            double mean = Average(values.ToArray());
            return mean == 0 ? double.NaN : 100.0 * StandardDeviation(values) / mean;
        }

        /// <summary>
        /// Total sum of squares about the mean, Σ(y - ȳ)²; NaN when there are no values.
        /// </summary>
        public static double ComputeTotalSumOfSquares(double[] values)
        {
            double mean = Average(values);
            if (double.IsNaN(mean))
            {
                return double.NaN;
            }

            double sum = 0;
            foreach (double v in values)
            {
                sum += (v - mean) * (v - mean);
            }

            return sum;
        }
    }
}
