/*
 * Options-menu entry indices 0 to 3, with Max at 4 as the count.
 */
namespace iBM_XNA
{
    public enum EOptions
    {
        MusicVolume	        = 0,
        FxVolume		    = 1,
        SoundSwitch		    = 2,
        Credits		        = 3,
        Max             	= 4
    }
}
