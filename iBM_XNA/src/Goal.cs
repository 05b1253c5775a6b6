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
    public class Goal : Disc
    {
        public float                _time;
        public float                _scale;
        public Color                _fadeColor;
        float                       _fadeAlpha;
        public bool                 _bPlayWinAnimation;

        public Goal( Game1 game ) : base( game )
        {
            _actorType          = (ushort)ActorType.Goal;
            _time               = 0;
            _bPlayWinAnimation  = false;
            _scale              = 1.0f;
            _fadeAlpha          = 0.9f;
            _fadeColor          = new Color( 1.0f, 1.0f, 1.0f, _fadeAlpha );
            DrawOrder           = 2;

            game._gameManager._goal = this;
        }
        public override void Update( GameTime gameTime )
        {
           
        }
        public override void Draw( GameTime gameTime )
        {
            _time               += 1.0f / 33.0f;
            _angle              = _time * 2.0f;

            if( _bPlayWinAnimation )
            {
                _fadeAlpha      *= 0.96f;
                _fadeColor.A    = ( byte )( _fadeAlpha * 255 );
                _scale          *= ( 1 + 0.02f );
            }

            Vector2 pos             = GetPosition();
            float radius            = GetRadius() * 1.0f;
            Rect2 rect              = new Rect2( -radius, -radius, 2 * radius, 2 * radius );

            _game._renderUtils.SetBlendState( BlendState.NonPremultiplied );

            _game._renderUtils.DrawTextureOrientedRect(
                rect,
                pos,
                _angle,
                new Vector2( _scale, _scale ),
                ETextures.Goal,
                new Rectangle( 0, 0, 256, 256 ),
                _fadeColor );

            _game._renderUtils.SetBlendState( BlendState.AlphaBlend );
        }
        public override void Serialize( Archive ar )
        {
            base.Serialize( ar );
        }
        public override void PostLoad()
        {
            DestroyBody();

            CircleShape circle                      = new CircleShape();
            circle._radius                  = GetRadius() * Physics.world2PhyScale;

            FixtureDef fd                           = new FixtureDef();
            fd.shape                                = circle;
            fd.filter.maskBits                      = 0;

            fd.density                              = 5;
            fd.friction                             = 0.3f;
            fd.restitution                          = 0.5f;

            CreateBody( false, fd );
        }
    }
}
