/*
 * Generic holder for a value whose subclasses define interpolation toward another value.
 */
using Microsoft.Xna.Framework;

namespace iBM_XNA
{
    public abstract class InterpValue<T>
    {
        public T _value;
        public abstract T Lerp(T outValue, float value);

        public InterpValue(T value)
        {
            _value = value;
        }
    };
}
