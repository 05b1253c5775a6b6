/** Defines a new composite type that we use to encasulate interpolatable values so that we
 * can have a single curve instead of a curve for x,y and z Designed to do the same thing
 * as the Unreal InterpValues
 */
using Microsoft.Xna.Framework;

namespace iBM_XNA
{
	/// <summary>
	/// Linear blend between the stored value and outValue. A fraction of 0 gives the stored value
	/// and 1 gives outValue; other fractions extrapolate.
	/// </summary>
	public class InterpVector2 : InterpValue<Vector2>
	{
		public InterpVector2(Vector2 value) : base(value)
		{
		}

		public override Vector2 Lerp (Vector2 outValue, float value)
		{
			// Example: stored (2,0), outValue (6,4), value 0.25 gives (3,1).
			return _value + (outValue - _value) * value;
		}
	}

	public class InterpFloat : InterpValue<float>
	{
		public InterpFloat(float value) : base(value)
		{
		}

		public override float Lerp (float outValue, float value)
		{
			return (_value + (outValue - _value) * value);
		}
	}

}
