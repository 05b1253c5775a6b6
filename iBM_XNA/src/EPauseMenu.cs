/*
 * Pause-menu entries Resume and Quit; Max, at 2, is their count.
 */
namespace iBM_XNA
{
    public enum EPauseMenu
    {
        Resume 	= 0,
        Quit		      = 1,
        Max				= 2
    }
}
