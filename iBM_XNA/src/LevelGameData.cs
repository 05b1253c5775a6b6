/*
 * Holds one level's result values: an id, a medal, a flower amount and a time, with no behavior of
 * its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace iBM_XNA
{
    public class LevelGameData
    {
        public int _id;
        public int _medal;
        public float _flowers;
        public float _time;
    }
}
