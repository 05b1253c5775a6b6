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
    public class ScrollImage
    {
        public Vector2 _cameraCenter;
        public Rect2 _cameraRect;
        public Rect2 _filmedRect;

        public ETextures _texture;
        public Vector2 _textureSize;
        public Rect2 _windowRect;
        public Rect2 _rect;

        Game1 _game;

        public ScrollImage( Game1 game )
        {
            _game           = game;

            _windowRect     = new Rect2( 0, 0, game.width, game.height );

            float ratio     = game.height / game.width;
            _filmedRect     = new Rect2( 0, 0, 480, 480 * ratio );

            _rect           = new Rect2( 0, 0, 1024, 1024 );

            _textureSize    = new Vector2( 1024, 1024 );

            _cameraRect     = new Rect2( 0, 0, 480, 480 * ratio );
        }
        public void SetCameraCenter( Vector2 center )
        {
            _cameraRect._origin     = center - _filmedRect._size * 0.5f;
            _cameraRect._size       = _filmedRect._size;
            _cameraRect._origin.X   = MathHelper.Clamp( _cameraRect._origin.X, 0, _textureSize.X - _filmedRect._size.X );
            _cameraRect._origin.Y   = MathHelper.Clamp( _cameraRect._origin.Y, 0, _textureSize.Y - _filmedRect._size.Y );
        }
        public void Draw( ResourceManager resourceManager )
        {
            Rect2 uvs       = new Rect2( _cameraRect );
            uvs._origin.X   /= 1024;
            uvs._origin.Y   /= 1024;
            uvs._size.X     /= 1024;
            uvs._size.Y     /= 1024;


            resourceManager._game._renderUtils.DrawTextureRect( _windowRect, _texture, uvs, Color.White );
        }
    }
}
