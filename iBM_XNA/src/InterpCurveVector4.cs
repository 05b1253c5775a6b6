/*
 * Evaluates a curve of Vector4 keys held in the inherited point array. An input at or before the
 * first key, or at or after the last, returns that key's value. Otherwise a linear scan finds the
 * bracketing pair, and the left key's mode picks a held value or a straight lerp.
 */
using Microsoft.Xna.Framework;

namespace iBM_XNA
{
	public class InterpCurveVector4 : InterpCurve<Vector4>
	{
		public InterpCurveVector4(int maxPoints) : base (maxPoints)
		{

		}
		
		/// <summary>
		/// Assumes points are sorted by ascending _inVal. PtIdx is kIndexNone only when the curve is empty.
		/// </summary>
		public Vector4 Eval(float _inVal, Vector4 Default, out int PtIdx)
		{
			int NumPoints = _numPoints;
			
			// If no Points, return the Default value, and INDEX_NONE.
			if(NumPoints == 0)
			{
				PtIdx = Constants.kIndexNone;
				return Default;
			}
			else if(NumPoints < 2 || _inVal <= _points[0]._inVal)
			{
				PtIdx = 0;
				return _points[0]._outVal;
			}
			else if(_inVal >= _points[NumPoints-1]._inVal)
			{
				PtIdx = NumPoints-1;
				return _points[NumPoints-1]._outVal;
			}
			else
			{
				for(var p=1; p<NumPoints; p++)
				{
					if(_inVal < _points[p]._inVal)
					{
						float diff = (_points[p]._inVal - _points[p-1]._inVal);
						// A zero-length segment or Constant mode holds the left key's value, which
						// also avoids dividing by zero.
						if(diff > 0 && _points[p-1].InterpMode != EInterpCurveMode.Constant)
						{
							// Alpha is the fraction along the segment: keys at 2 and 6 with input
							// 3 give 0.25.
							float Alpha = (_inVal - _points[p-1]._inVal)/diff;
							PtIdx = p-1;
							
							if(_points[p-1].InterpMode == EInterpCurveMode.Linear || _points[p-1].InterpMode == EInterpCurveMode.CurveAuto)
							{
								return MathUtils.Lerp(_points[p-1]._outVal, _points[p]._outVal, Alpha);
							}
						}
						else
						{
							PtIdx = p-1;
							return _points[p-1]._outVal;
						}
					}
				}
				
				PtIdx = NumPoints-1;
				return _points[NumPoints-1]._outVal;
			}
		}
	}
}
