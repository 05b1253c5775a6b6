using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#if PROFILE
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Phone.Tasks;
#endif

namespace iBM_XNA
{
    public class ActionScriptManager
    {
        public ActionGroup _current;

        public ActionScriptManager()
        {
            
        }
        public void Tick()
        {
            if( _current != null )
                _current.Tick();
        }
        public void Render()
        {
            if( _current != null )
                _current.Render();
        }
    }
}
