/*
 * Factory that rebuilds a Wheel from an archive and finishes its setup.
 */
using iBM_XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using Microsoft.Phone.Tasks;
using Box2D.XNA;
using iBM_Data;
namespace iBM_XNA
{
    public class WheelCreator : ActorCreator
    {
        public override Actor CreateInstance(Game1 game, Archive ar)
        {
            Wheel result = new Wheel(game, false);
            // Fields are read from the archive before PostLoad runs, so PostLoad works with the
            // loaded values.
            result.Serialize(ar);
            result.PostLoad();
            return result;
        }
    }
} // namespace 
