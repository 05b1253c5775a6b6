/*
 * Stores up to a fixed number of curve points in an array allocated once. Each point holds an
 * input key, an output value and an interpolation mode. AddPoint keeps the points sorted by key by
 * inserting in order, while AppendPoint writes after the last point without checking order. The
 * array is sorted only while every point before it was added in key order.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace iBM_XNA
{
    #region InterpCurve
    public class InterpCurve<T>
    {
        protected InterpCurvePoint<T>[] _points;
        protected int _maxPoints;
        protected int _numPoints;

        public InterpCurve()
        {
            _maxPoints = 0;
            _numPoints = 0;
        }

        /// <summary>
        /// With maxPoints of zero or less, no array is allocated and _points stays null.
        /// </summary>
        public InterpCurve(int maxPoints)
        {
            if (maxPoints > 0)
            {
                _maxPoints = maxPoints;
                _points = new InterpCurvePoint<T>[_maxPoints];
            }
        }

        /// <summary>
        /// The scan stops at the first point whose key is not less than the new one, then shifts
        /// the tail up one slot. With keys 0, 1, 2, adding 1 lands at index 1, ahead of the
        /// existing 1. Returns the index where the point was inserted.
        /// </summary>
        public int AddPoint(float _inVal, T _outVal)
        {
            int index = 0;

            // Find current CurveIndex that we are greater than
            for (index = 0; index < _numPoints && _points[index]._inVal < _inVal; index++)
            { }

            Array.Copy(_points, index, _points, index + 1, _numPoints - index);
            _points[index] = new InterpCurvePoint<T>(_inVal, _outVal);
            _numPoints++;
            return index;
        }

        /// <summary>
        /// Points appended this way get Linear mode; the overload below takes the mode as an
        /// argument.
        /// </summary>
        public int AppendPoint(float _inVal, T _outVal)
        {
            int index = _numPoints++;
            InterpCurvePoint<T> o = new InterpCurvePoint<T>(_inVal, _outVal);
            o.InterpMode = EInterpCurveMode.Linear;
            _points[index] = o;
            return index;
        }

        public int AppendPoint(float _inVal, T _outVal, EInterpCurveMode mode)
        {
            int index = _numPoints++;
            InterpCurvePoint<T> o = new InterpCurvePoint<T>(_inVal, _outVal);
            o.InterpMode = mode;
            _points[index] = o;
            return index;
        }
    }
    #endregion
}
