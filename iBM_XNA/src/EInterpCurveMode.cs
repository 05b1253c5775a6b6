/*
 * Interpolation curve modes, with Unknown as value 3 after the three named modes.
 */
namespace iBM_XNA
{
    public enum EInterpCurveMode
    {
        Linear       = 0,
        CurveAuto    = 1,
        Constant     = 2,
        Unknown	    = 3
    }
}
