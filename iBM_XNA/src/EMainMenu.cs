/*
 * Main-menu entry indices 0 to 4; Max, at 5, gives the entry count.
 */
namespace iBM_XNA
{

    public enum EMainMenu
    {
        Play		      = 0,
        Leaderboards	  = 1,
        Achievements      = 2,
        Options           = 3,
        PurchaseFullGame  = 4,
        Max				  = 5
    }
}
