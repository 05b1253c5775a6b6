/*
 * Builds on EItemInventory.LastGame, which is 8, so FirstEditor is 9 and Max is 10.
 */
namespace iBM_XNA
{
    public enum EListItems
    {
        LastGame	        = (int)EItemInventory.LastGame,
        FirstEditor	        = (int)EItemInventory.LastGame + 1,
        Max				    = (int)EItemInventory.LastGame + 2
    }
}
