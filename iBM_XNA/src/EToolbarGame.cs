/*
 * In-game toolbar button indices 0 to 9; Max, at 10, counts them all.
 */
namespace iBM_XNA
{
    public enum EToolbarGame
    {
        Back		= 0,
        Undo		= 1,
        Redo		= 2,
        Save		= 3,
        Rename		= 4,
        Edit		= 5,
        Help		= 6,
        Reset		= 7,
        DevUnlockIslands = 8,
        Quit		= 9,
        Max			= 10
    }
}
