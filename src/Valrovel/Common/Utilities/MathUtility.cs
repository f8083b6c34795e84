using System;
using System.Text;

namespace Valrovel.Common.Utilities
{
    public static class MathUtility
    {
        /// <summary>
        /// Rounds halves to the even neighbour (banker's rounding), so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public static int RoundToInt(float value)
        {
            return (int)Math.Round(value, MidpointRounding.ToEven);
        }

        /// <summary>
        /// Rounds to the nearest multiple of step, e.g. 93 with step 5 gives 95.
        /// </summary>
        public static int RoundToNearestInt(float value, int step)
        {
            return RoundToInt(value / step) * step;
        }

        /// <summary>
        /// "+" for a positive or zero polarity, "-" for a negative one; invert swaps them.
        /// </summary>
        public static string GetSignString(float polarity, bool invert)
        {
            bool positive = polarity >= 0f;
            return positive != invert ? "+" : "-";
        }

        /// <summary>
        /// A remainder that is never negative for a positive divisor, e.g. -1 mod 12 gives 11.
        /// </summary>
        public static int Modulo(int value, int divisor)
        {
            int remainder = value % divisor;
            return remainder < 0 ? remainder + divisor : remainder;
        }

        public static float Modulo(float value, float divisor)
        {
            float remainder = value % divisor;
            return remainder < 0f ? remainder + divisor : remainder;
        }

        public static bool IsEven(int value)
        {
            return value % 2 == 0;
        }

        static readonly int[] RomanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        static readonly string[] RomanNumerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

        /// <summary>
        /// Roman numerals for 1 and up, e.g. 4 gives "IV"; zero or less gives the number itself.
        /// </summary>
        public static string ToRoman(int value)
        {
            if (value <= 0)
            {
                return value.ToString();
            }

            var roman = new StringBuilder();
            for (int i = 0; i < RomanValues.Length; i++)
            {
                while (value >= RomanValues[i])
                {
                    roman.Append(RomanNumerals[i]);
                    value -= RomanValues[i];
                }
            }
            return roman.ToString();
        }
    }

    /// <summary>
    /// The rounding helpers of MathUtility written after the value, e.g. cost.RoundToInt().
    /// </summary>
    public static class MathUtilityExtensions
    {
        public static int RoundToInt(this float value)
        {
            return MathUtility.RoundToInt(value);
        }

        public static int RoundToNearestInt(this float value, int step)
        {
            return MathUtility.RoundToNearestInt(value, step);
        }
    }
}
