/*
 * Actor kind tags: basic shapes use 0 to 3, and game actors run from 16 up to Max at 30.
 */
namespace iBM_XNA
{
    public enum ActorType
    {
        None = 0,
        Brick = 1,
        Disc = 2,
        StaticShape = 3,
        /// <summary>
        /// FirstGame and Bomb share the value 16, which marks where game actors begin.
        /// </summary>
        FirstGame  = 16,
        Bomb       = 16,
        Goal       = 17,
        Ball       = 18,
        Chain      = 19,
        Balloon    = 20,
        Wheel      = 21,
        CircularSaw= 22,
        Shuttle    = 23,
        Bar        = 24,
        Sign       = 25,
        Prop       = 26,
        Bonus      = 27,
        Boss       = 28,
        Mine       = 29,
        Max        = 30
    }
}
