/*
 * Copies a one-dimensional array into column 0 of an n-by-1 two-dimensional array, throwing
 * ArgumentException on null and returning a 0-by-1 array for empty input.
 */
using System;

namespace Brimerel.MIP.Reader.Calculations
{
    public abstract class ArrayUtil
    {
        public static double[,] ArrayToMultiDimArray(double[] array)
        {
            if (array == null)
            {
                throw new ArgumentException("Input array null.");
            }

            var newArray = new double[array.Length, 1];

            for (var i = 0; i < array.Length; ++i)
            {
                newArray[i, 0] = array[i];
            }

            return newArray;
        }
    }
}
