using Microsoft.Xna.Framework;

namespace iBM_XNA {
	//A float curve that can be interpolated. (wrapper for InterpCurve<FLOAT> )
    public class InterpCurveFloat : InterpCurve<float>
    {

        public InterpCurveFloat(int maxPoints) : base(maxPoints) { }
        //Evaluates the value of the point based at the supplied X value.
        public float Eval(float _inVal, float Default, out int PtIdx)
        {
            int NumPoints = _numPoints;

            // If no points, return the Default value.
            if (NumPoints == 0)
            {
                PtIdx = Constants.kIndexNone;
                return Default;
            }

            // If only one point, or X is before the first point in the curve, return the first points value.
            if (NumPoints < 2 || _inVal <= _points[0]._inVal)
            {
                PtIdx = 0;
                return _points[0]._outVal;
            }

            // If X is after the last point in the curve points, return the last points value.
            if (_inVal >= _points[NumPoints - 1]._inVal)
            {
                PtIdx = NumPoints - 1;
                return _points[NumPoints - 1]._outVal;
            }

            // Somewhere with the range of the points, do the evaluation between the two nearest points.
            for (int i = 1; i < NumPoints; i++)
            {

                if (_inVal < _points[i]._inVal)
                {

                    float Diff = _points[i]._inVal - _points[i - 1]._inVal;
                    if (Diff > 0 && _points[i - 1].InterpMode != EInterpCurveMode.Constant)
                    {

                        // Blend between points with CurveInterpFunction that defines how. Must evaluate to 0.0-1.0
                        float Alpha = (_inVal - _points[i - 1]._inVal) / Diff;
                        PtIdx = i - 1;
                        if (_points[i - 1].InterpMode == EInterpCurveMode.Linear || _points[i - 1].InterpMode == EInterpCurveMode.CurveAuto)
                        {
                            return MathUtils.Lerp(_points[i - 1]._outVal, _points[i]._outVal, Alpha);
                        }
                    }
                    else
                    {

                        PtIdx = i - 1;
                        return (_points[i - 1]._outVal);
                    }
                }
            }

            //If we pass in an inVal that is way too large or too small the result we would get would be
            // previously undefined because no value inside the for loop would be
            //returned. In this case, return the point closest to inVal.
            PtIdx = NumPoints - 1;
            return (_points[NumPoints - 1]._outVal);
        }
    }; 
}
