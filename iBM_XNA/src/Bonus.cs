using Box2D.XNA;
using System;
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
    public class Bonus : Disc
    {
        public ParticleEmitter      _starFx;
        public Vector2              _swingScale;
        public float                _swingTime;
        public float                _swingAngle;
        public float                _deltaTime;
        public bool                 _bIsActive;

        public Bonus( Game1 game ) : base( game )
        {
            _actorType          = (ushort)ActorType.Bonus;
            _bCanScaleInEditor  = false;
            _starFx             = InitStarFx();

            game._gameManager.AddTickableActor( this );
            ++game._gameManager._numBonus;
            Reset();
        }
        ParticleEmitter InitStarFx()
        {
            ParticleEmitter particleEmitter     = new ParticleEmitter( _game._particleManager, 10 );

            particleEmitter._bAllowSpawning     = false;
            particleEmitter._maxLifeTime        = 0.6f;
            particleEmitter._spawnRate          = 100.0f;
            particleEmitter._emitterGravity     = new Vector2( 0, 0 );
            particleEmitter._texture            = (int)ETextures.Star1;
          
            BaseParticle baseParticle           = particleEmitter._initParticle;

            baseParticle._vel                   = new Vector2( 0, 0 );
            baseParticle._size                  = new Vector2( 30, 30 );
            baseParticle._color                 = new Vector4( 1.0f, 1.0f, 1.0f, 1.0f );

            ParticleGenerator generator         = particleEmitter._generator;

            generator._maxVelocityAngleRange    = 0.0f;
            generator._maxAngularVelocityRange  = 0.0f;
            generator._maxPositionSize          = new Vector2( 30, 30 );
            generator._startingAngle            = 0;
            generator._maxRangeAngle            = 0;
            generator._numSpriteUVSets          = 2;
            generator._uvSets                   = new Rect2[ generator._numSpriteUVSets ];
            generator._uvSets[0]                = new Rect2( 0, 0, 0.5f, 1 );
            generator._uvSets[1]                = new Rect2( 0.5f, 0, 0.5f, 1 );

            particleEmitter._curveSize          = new InterpCurveVector2( 3 );
            InterpCurveVector2 curveSize        = particleEmitter._curveSize;

            curveSize.AppendPoint( 0.0f, new Vector2( 10, 10 ) );
            curveSize.AppendPoint( 0.5f, new Vector2( 20, 20 ) );
            curveSize.AppendPoint( 1.0f, new Vector2( 10, 10 ) );

            particleEmitter._curveColor         = new InterpCurveVector4( 4 );
            InterpCurveVector4 curveColor       = particleEmitter._curveColor;

            curveColor.AppendPoint( 0.0f,   new Vector4( 1.0f, 1.0f, 1.0f, 1.0f ) );
            curveColor.AppendPoint( 0.8f,   new Vector4( 1.0f, 1.0f, 1.0f, 1.0f ) );
            curveColor.AppendPoint( 1.0f,   new Vector4( 1.0f, 1.0f, 1.0f, 0.0f ) );

            return particleEmitter;
        }
        public override void FinishDestroy()
        {
            _game._gameManager.RemoveTickableActor( this );
            base.FinishDestroy();
        }
        public void Reset()
        {
            _bIsActive      = true;
            _swingTime      = Rand.RandomFloat() * 1.0f;
            _swingAngle     = 0;
            _swingScale     = new Vector2( 1, 1 );
        }
        public override void Update( GameTime gameTime )
        {
        }
        public override void Draw( GameTime gameTime )
        {
            if( _bIsActive == false )
                return;

            _swingScale.X       = 1.0f + 0.15f * ( float )Math.Sin( _swingTime * 8 );
            _swingScale.Y       = 1.0f + 0.15f * ( float )Math.Sin( ( _swingTime + 0.3f ) * 14 );
            _swingTime          += ( 1.0f / 30.0f ) * 0.8f;      // 30 fps

            Vector2 pos         = GetPosition();
            float radius        = GetRadius() * 1.5f;
            Rect2 rect          = new Rect2( -radius, -radius, radius * 2, radius * 2 );

            _game._renderUtils.DrawTextureOrientedRect( rect, pos, _angle + _swingAngle, _swingScale, ETextures.Bonus, new Rectangle( 0, 0, 64, 64 ) );
        }
        public override void Serialize( Archive ar )
        {
            base.Serialize( ar );
        }
        public override void PostLoad()
        {
            DestroyBody();

            SetRadius( 15 );

            CircleShape circle                      = new CircleShape();
            circle._radius                  = GetRadius() * Physics.world2PhyScale;

            FixtureDef fd                           = new FixtureDef();
            fd.shape                                = circle;
            fd.filter.maskBits                      = 0;

            CreateBody( false, fd );
        }
    }
}
