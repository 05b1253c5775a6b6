/*
 * A static scenery prop is drawn as a textured quad whose texture, UV rectangle, render layer and
 * tutorial flag come from a shared PropData table, looked up by category and id. LoadContent fills
 * that table for the current environment, so it must run before PostLoad. After deserialization,
 * PostLoad calls SetId to resolve the look, then rebuilds a physics body whose fixture has a zero
 * mask. Draw advances a wobble for some categories and, for category 3, draws a second pupil quad
 * that is pushed toward a selected actor or a ball.
 */
using System;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using iBM_Data;

namespace iBM_XNA
{
    public class Prop : Brick
    {
        /// <summary>
        /// Shared by every prop; each LoadContent call replaces the whole array, so lookups made
        /// after an environment switch read the new table.
        /// </summary>
        public static PropData[] _props;
        public Rectangle _propUVs;
        /// <summary>
        /// Phase accumulator for the wobble; it is advanced only inside Draw and only for
        /// categories 0 and 2.
        /// </summary>
        public float _swingTime;
        public float _swingAngle;
        public Vector2 _swingScale;
        public int _category;
        public int _propId;
        public bool _bIsTutorialElement;

        /// <summary>
        /// Pupil UVs and eye flag are set only by SetId when the category is 3.
        /// </summary>
        public Rect2 _propPupilUVs;
        public bool _bIsEye;

        public Prop(Game1 game)
            : base(game)
        {
            _actorType = (ushort)ActorType.Prop;
            _bIsStatic = true;
            // Reset randomizes the wobble phase, so props created together do not scale in step.
            Reset();
        }

        private void Reset()
        {
            _swingTime = Rand.RandomFloat() * 1.0f;
            _swingAngle = 0.0f;
            _swingScale = new Vector2(1.0f, 1.0f);
        }

        /// <summary>
        /// Empty on purpose for this class: all animation happens in Draw, so the wobble advances
        /// only on frames where the prop is drawn.
        /// </summary>
        public override void Update(GameTime gameTime)
        {

        }

        public override void Draw(GameTime gameTime)
        {
            // Tutorial elements are skipped when tutorial display is off or the interface is
            // hidden; other props always draw.
            if (!_game._gameManager._bDisplayTutorialElements || _game._gameView._bHideInterface)
            {
                if (_bIsTutorialElement)
                {
                    return;
                }
            }


            _game._renderUtils.SetBlendState(BlendState.AlphaBlend);

            //hack: bring this outside
            float deltaTime = gameTime.ElapsedGameTime.Milliseconds * 0.001f;

            // Category 0 pulses both axes by up to 15% at different frequencies.
            // ElapsedGameTime.Milliseconds is the millisecond part of the frame time, so a 16 ms
            // frame adds 0.0128 to the phase; at phase 0.196, sin(1.57) is about 1 and X scale is
            // about 1.15.
            if (_category == 0)
            {
                _swingScale.X = 1.0f + 0.15f * (float) Math.Sin(_swingTime * 8.0f);
                _swingScale.Y = 1.0f + 0.15f * (float) Math.Sin((_swingTime + 0.3f) * 14.0f);

                _swingTime += deltaTime * 0.8f;
            }
            else if(_category == 2 && _game._gameView._environment == EEnv.Moshitozor)
            {
                // Category 2 wobbles only in the Moshitozor environment, and more gently: 10% on X
                // and 5% on Y.
                _swingScale.X = 1.0f + 0.1f * (float) Math.Sin(_swingTime * 8.0f);
                _swingScale.Y = 1.0f + 0.05f * (float) Math.Sin(_swingTime * 12.0f);

                _swingTime += deltaTime*0.8f;
            }

            // The pivot is moved by the half height along the prop's rotated vertical axis; at
            // angle 0 the offset is (0, -extent.Y), so point becomes Center + (0, extent.Y).
            Vector2 point = Center();

            //rotate point by angle
            Matrix rot = Matrix.CreateRotationZ(_angle);
                        Vector2 offset = Vector2.Transform(new Vector2(0.0f, -_box._extent.Y), rot);
            point -= offset;

            Rect2 rect = ((RectComponent)_physicsComponent).GetRect2();
            // The rect origin is shifted by the same half height, so rotation and swing scale act
            // around the pivot point computed above rather than the center.
            rect._origin -= new Vector2(0, _box._extent.Y);
            _game._renderUtils.DrawTextureOrientedRect(rect, point, _angle + _swingAngle, _swingScale, (ETextures)_texture, _propUVs);

            // Eyes draw a pupil quad over the prop that is pushed toward the tracked actor.
            if (_bIsEye)
            {
                // In Edit mode it follows the user's selected actor; otherwise it falls back to a
                // ball.
                Actor controlledActor = null;

                if (_game._gameMode == GameMode.Edit)
                {
                    // In Edit mode the pupil follows the user's selected actor; otherwise it falls
                    // back to a ball.
                    controlledActor = _game._gameManager.FindSelectedUserActor();
                }

                //look for next ball
                if (controlledActor == null)
                {
                    controlledActor = _game._gameManager.FindActorByType(ActorType.Ball);
                }

                if (controlledActor != null)
                {
                    Vector2 actorPoint = controlledActor.GetPosition();
                    Vector2 dir = actorPoint - point;

                    dir.Normalize();

                    //length of radius limit
                    float maxSize = rect._size.X * 5 / 32;
                    // The pupil is pushed by 5/32 of the rect width toward the actor; a 32 px wide
                    // prop moves it 5 px.
                    Vector2 newOffset = dir * maxSize;
                    rect._origin = rect._origin + newOffset;

                    // The pupil uses the same pivot, angle and swing scale as the body, so it
                    // wobbles with it.
                    _game._renderUtils.DrawTextureOrientedRect(rect, point, _angle + _swingAngle, _swingScale, (ETextures)_texture, _propPupilUVs.GetRectangle());
                }
            }
        }

        /// <summary>
        /// Resolves the visual data for a category and id. The out arguments write straight into
        /// _texture, _propUVs and _renderLayer, and DrawOrder then follows the looked-up layer.
        /// </summary>
        void SetId(int category, int id)
        {
            bool bIsTutorialElement;

            GetTextureAndUVs(category, id, out _texture, out _propUVs, out _renderLayer, out bIsTutorialElement);
            DrawOrder = _renderLayer;
            _bIsTutorialElement = bIsTutorialElement;
            _category = category;
            _propId = id;

            // Category 3 marks the prop as an eye and fixes its pupil UVs to a 32x32 cell at (144,
            // 48).
            if (category == 3) //eyes
            {
                _propPupilUVs = new Rect2(144, 48, 32, 32);
                _bIsEye = true;
            }
        }

        #region serialize

        /// <summary>
        /// Only category and id are stored beyond the base data; texture, UVs and layer are rebuilt
        /// from them in PostLoad. The read and write order must stay category then id.
        /// </summary>
        public override void Serialize(Archive ar)
        {
            base.Serialize(ar);
            ar.Serialize(ref _category);
            ar.Serialize(ref _propId);
        }

        public override void PostLoad()
        {
            // Needs _props already loaded for the current environment, because SetId searches that
            // table.
            SetId(_category, _propId);

            // Any existing body is destroyed first, so reloading a prop does not leave its old
            // body behind.
            DestroyBody();
            PolygonShape boxShape = new PolygonShape();
            FixtureDef fixtureDef = new FixtureDef();
            fixtureDef.shape = boxShape;
            // A zero mask makes the fixture collide with nothing under Box2D filtering, so the
            // body only carries position and shape.
            fixtureDef.filter.maskBits = 0x0000;
            fixtureDef.density = 5.0f;
            fixtureDef.friction = 0.3f;
            fixtureDef.restitution = 0.5f;
            CreateBody(false, fixtureDef);
        }

        /// <summary>
        /// Loads the country table regardless of environment.
        /// </summary>
        public static void LoadContent(ContentManager content)
        {
            _props = content.Load<PropData[]>("PropsCountry");
        }

        public static void LoadContent(ContentManager content, EEnv environment)
        {
            switch (environment)
            {
                case EEnv.Water:
                    _props = content.Load<PropData[]>("PropsWater");
                    break;
                case EEnv.Night:
                    _props = content.Load<PropData[]>("PropsNight");
                    break;
                case EEnv.Snow:
                    _props = content.Load<PropData[]>("PropsSnow");
                    break;
                case EEnv.Moshitozor:
                    // The asset name is spelled differently from the enum value and must match the
                    // content file as written.
                    _props = content.Load<PropData[]>("PropsMokitozor");
                    break;
                default:
                    _props = content.Load<PropData[]>("PropsCountry");
                    break;
            }
        }

        /// <summary>
        /// Does a linear search and takes the first entry whose category and id both match. Every
        /// path assigns all out parameters. If nothing matches, or the table is empty, the result
        /// is the full 256x256 area of ENV_Props on layer 0, not a tutorial element.
        /// </summary>
        public static void GetTextureAndUVs(int category, int id, out int texture, out Rectangle uvs, out short renderLayer, out bool bIsTutorialElement)
        {
            texture = 0;

            foreach (PropData prop in _props)
            {
                if ((prop.category == category) && (prop.id == id))
                {
                    uvs = new Rectangle(prop.x, prop.y, prop.width, prop.height);
                    renderLayer = (short)prop.layer;
                    // Any nonzero stored value counts as true.
                    bIsTutorialElement = (prop.bIsTutorialElement == 0) ? false : true;

                    // Page 1 selects the second props texture; every other page value uses the
                    // first.
                    switch (prop.page)
	                {
                        case 1:
                            texture = (int) ETextures.ENV_Props2;
                            break;
                        default:
                            texture = (int) ETextures.ENV_Props;
                            break;
	                }
                    
                    return;
                }
            }

            bIsTutorialElement = false;
            renderLayer = 0;
            uvs = new Rectangle(0, 0, 256, 256);
            texture = (int) ETextures.ENV_Props;
        }

        #endregion
    }
}
