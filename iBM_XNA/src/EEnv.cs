/*
 * Environment identifiers 0 to 10; Max, at 11, is one past Menu and equals their count.
 */
namespace iBM_XNA
{
    public enum EEnv
    {
        Spring = 0,
        Night  = 1,
        Snow   = 2,
        Country= 3,
        Indus  = 4,
        Water  = 5,
        Moshitozor = 6,
        Jungle = 7,
        Doodle = 8,
        Editor = 9,
        Menu   = 10,
        Max    = 11,
    }
}
