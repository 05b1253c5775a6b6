/*
 * Purchase-screen choices 0 and 1; Max, at 2, is the count.
 */
namespace iBM_XNA
{
    public enum EPurchase
    {
        Continue = 0,
        Purchase = 1,
        Max	= 2
    }
}
