using System;

using Microsoft.Xna.Framework;
using Box2D.XNA;
using Microsoft.Xna.Framework.Graphics;


namespace iBM_XNA
{
    public static class MathUtils
    {
        /// <summary>
        /// Calculate the true modulo (comportement mathématique du modulo)
        /// </summary>
        /// <param name="value"> Value to modulo</param>
        /// <param name="divisor"> Value to divide with</param>
        public static float GoogleModulo(float value, float divisor)
        {
            // Floor, not truncation, keeps the result in [0, divisor) for a positive divisor: -1
            // mod 3 gives floor(-1/3) = -1, then -1 - (-1 * 3) = 2, where % would give -1. The
            // divisor must not be zero.
            long V = (long)Math.Floor(value / divisor);
            return value - V * divisor;
        }

        /// <summary>
        /// Linear Interpolation Formule for floats
        /// </summary>
        /// <param name="A">From</param>
        /// <param name="B">To</param>
        /// <param name="value">Percent (0 to 1)</param>
        public static float Lerp(float A, float B, float value)
        {
            // Value is not clamped, so values outside 0 to 1 extrapolate beyond A or B. Lerp(2, 6,
            // 0.25) = 2 + 4 * 0.25 = 3.
            return A + (B - A) * value;
        }

        /// <summary>
        /// Linear Interpolation Formule for Vector2
        /// </summary>
        /// <param name="A">From</param>
        /// <param name="B">To</param>
        /// <param name="value">Percent (0 to 1)</param>
        public static Vector2 Lerp(Vector2 A, Vector2 B, float value)
        {
            // Same formula, applied to each component.
            return A + (B - A) * value;
        }

        /// <summary>
        /// Linear Interpolation Formule for Vector3
        /// </summary>
        /// <param name="A">From</param>
        /// <param name="B">To</param>
        /// <param name="value">Percent (0 to 1)</param>
        public static Vector3 Lerp(Vector3 A, Vector3 B, float value)
        {
            return A + (B - A) * value;
        }

        /// <summary>
        /// Linear Interpolation Formule for Vector4
        /// </summary>
        /// <param name="A">From</param>
        /// <param name="B">To</param>
        /// <param name="value">Percent (0 to 1)</param>
        public static Vector4 Lerp(Vector4 A, Vector4 B, float value)
        {
            return A + (B - A) * value;
        }
    }
}
