using System;

namespace Box2D.XNA.TestBed.Framework
{
	public class Rand
	{
		public static int RAND_LIMIT = 32767;
        /// <summary>
        /// A fixed seed makes the sequence repeat identically on every run.
        /// </summary>
        public static Random rand = new Random(787295981);

        /// Random number in range [-1,1]
		public static float RandomFloat()
		{
            float r = (float)((rand.NextDouble() * 2.0) - 1.0);
			return r;
		}

		/// Random floating point number in range [lo, hi]
        public static float RandomFloat(float lo, float hi)
		{
            float r = (float)rand.NextDouble();
			// Maps [0, 1) onto [lo, hi). For example, lo 2, hi 6 and r 0.5 give 4.
			r = (hi - lo) * r + lo;
			return r;
		}
	}
}
