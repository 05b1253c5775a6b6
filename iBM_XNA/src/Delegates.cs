/*
 * Callback signatures for UI button selection and scrollbar value changes.
 */
using System;

namespace iBM_XNA
{
    public delegate void OnUIButtonSelectCallback(Int32 index, object userData);
    public delegate void OnScrollbarChangeValue(float value, Int32 userData);
}
