/** Another Unreal port, an interpolatable curve container */
using Microsoft.Xna.Framework;

namespace iBM_XNA
{
	/// <summary>
	/// One key of an interpolation curve: input position _inVal, output _outVal, optional tangents,
	/// and the mode Eval uses for the segment starting at this key.
	/// </summary>
	public class InterpCurvePoint<T> 
	{
		public float _inVal;
		public T _outVal;
		public T ArriveTangent;
		public T LeaveTangent;

		public EInterpCurveMode InterpMode;

		public InterpCurvePoint() 
		{
		}
		
		public InterpCurvePoint(float In, T Out, T InArriveTangent, T InLeaveTangent, EInterpCurveMode InInterpMode) 
		{
			_inVal = In;
			_outVal = Out;
			ArriveTangent = InArriveTangent;
			LeaveTangent = InLeaveTangent;
			InterpMode = InInterpMode;
		}
		
		/// <summary>
		/// Tangents keep the default value of T and the mode is CurveAuto.
		/// </summary>
		public InterpCurvePoint(float In, T Out) 
		{
			_inVal = In;
			_outVal = Out;
			InterpMode = EInterpCurveMode.CurveAuto;
		}

		/// <summary>
		/// Only CurveAuto counts as a curve key here.
		/// </summary>
		public bool IsCurveKey()
		{
			return InterpMode == EInterpCurveMode.CurveAuto;
		}

	}
}
