/*
 * Bar kinds numbered 0 to 3: rope, bar, fence and line.
 */
namespace iBM_XNA
{
    public enum EBarType
    {
        Rope = 0,
        Bar  = 1,
        Fence= 2,
        Line = 3,
    }
}
