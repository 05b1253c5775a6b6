/*
 * Sound identifiers numbered implicitly from 0 at Thrust, so each member's value is its position
 * in the list, and inserting a member shifts every later value.
 */
namespace iBM_XNA
{
    public enum ESounds
    {
        Thrust = 0,			
        Telnedex,			
        Start,
        Success,
        Failure,
        EditAttach,	
        EditBalloon1,
        EditBalloon2,
        EditBomb,
        EditGeneric,
        EditWheel,
        EditRope,
        Erase,
        StartStop,
        Bonus,
        Bonus_1,
        Bonus_2,
        Bonus_3,
        MenuClick,
        MenuScroll,
        Replay,
        Stamp,
        Tic,
        BombOn,
        BombExplosion,
        BalloonPop,
        Spiral,
        /// <summary>
        /// Hit1 through Hit5 are consecutive, so Hit1 plus an offset from 0 to 4 reaches each of
        /// them.
        /// </summary>
        Hit1,
        Hit2,
        Hit3,
        Hit4,
        Hit5,
        Balloon1,
        Balloon2,
        Balloon3,

        Fly1,
        Fly2,
        Fly3,
        Fly4,
        Fly5,

        // Sound of mokis out of trigger zone
        Relief,
        // Mokis trigged 
        Surprised1,
        Surprised2,
        Surprised3,
        Surprised4,
        /// <summary>
        /// Max is 45, one past Surprised4, so it equals the number of sounds and can size a
        /// per-sound array.
        /// </summary>
        Max
    }

}
