/*
 * Two explosive kinds: Bomb is 0 and Mine is 1.
 */
namespace iBM_XNA
{
    public enum EBombType
    {
        Bomb = 0,
        Mine = 1
    }
}
