/*
 * End-of-level button indices 0 to 3; Max, at 4, is their count.
 */
namespace iBM_XNA
{
    public enum EListEndLevelButtons
    {
        Replay	= 0,
        Next	= 1,
        Rate = 2,
        Quit	= 3,
        Max		= 4
    }
}
