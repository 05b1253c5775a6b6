using Box2D.XNA;
using iBM_Data;
using System;
using System.IO;
using System.Linq;


#if WINDOWS_PHONE
using Microsoft.Phone;
using Microsoft.Phone.Applications;
using Microsoft.Phone.Net;
using Microsoft.Phone.Info;
using System.Security.Cryptography;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using System.Net.NetworkInformation;
using Microsoft.Devices;
#endif

#if NETFX_CORE
using Windows.Storage;
using Windows.Networking.Sockets;
using Windows.Networking;
using SQLite;
using Windows.UI.Core;
using Windows.Foundation;
#endif

#if WINDOWS
#endif
    
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace iBM_XNA
{
    public class UIListGameItem : UIList.Item
    {
        public int _numItems;

        public override void Draw(ResourceManager resourceManager)
        {
            UIListGameItems ownerAsGameItems = (UIListGameItems)_owner;
           
            Rect2 destRect = new Rect2();
            if (ownerAsGameItems._bIsEditingInventory)
            {
                destRect = new Rect2(_rect._origin.X + 38, _rect._origin.Y, 48, 48);
                Rect2 inventoryItemRect = new Rect2(_rect._origin.X, _rect._origin.Y + 8, 32, 32);
                ownerAsGameItems._game._renderUtils.DrawTextureRect(inventoryItemRect, (ETextures)_texture, _uvs, Color.White);
            }
            else
            {
                destRect = _rect; destRect._origin.X += 8;
                ownerAsGameItems._game._renderUtils.DrawTextureRect(destRect, (ETextures)_texture, _uvs, Color.White);
            }

            int displayedNumItems = Math.Min(9, _numItems);
            resourceManager._game._renderUtils.Flush();
            resourceManager._fontMediumNoOutline.Render(new Rect2(destRect._origin.X, (destRect._origin.Y + destRect._size.Y) - 16, 100, 100), String.Format("{0}", displayedNumItems), Font.Alignment.Left, Color.White, Font.Alignment.Top);
        }

        public override bool TouchesBegan(Vector2 location) { return false; }
        public override bool TouchesMoved(Vector2 location) { return false; }
        public override bool TouchesEnded(Vector2 location)
        {
            if (IsInside(location))
            {
                if (location.X < _rect._origin.X + _rect._size.X * 0.5f )
                    _numItems--;
                else
                    _numItems++;

                _numItems = Math.Min(Math.Max(_numItems, 0), 9);
                return true;
            }
            return false;
        }
    }

    public class UIListGameItems : UIList
    {

        public static Vector2 panelHidden;
        public static Vector2 panelVisible;
        public static Vector2 panelVisibleLarge;
        public Game1 _game;
        UISkin _bgSkin;
        public Inventory _inventory;
        UIListGameItem[] _items;
        public Actor _newlySpawned;
        public Vector2 _targetPos;

        public double _startBlendTime;
        public bool _bIsEmpty;
        public bool _bIsEditor;
        public bool _bIsEditingInventory;
        public bool _bIsPlacingProps;

        public UIListGameItems(Game1 game)
            : base(new Vector2(716, 40), new Vector2(84, 400))
        {
            panelVisible = new Vector2(game.width - 84, _rect._origin.Y);
            panelHidden = new Vector2(game.width, _rect._origin.Y);

            panelVisibleLarge = new Vector2(game.width - 128, _rect._origin.Y);

            _game = game;
            UISkin uiSkin = new UISkin();
            float[] tileSizes = new float[] { 16, 24, 24 };
            UISkin.InitTilesUvs(uiSkin._bgTiles, new Vector2(0, 0), 16, tileSizes);
            uiSkin._bgTexture = (int)ETextures.Hud_PanelsInventoryTop;
            uiSkin._textureSize = new Vector2(64, 64);
            _bgSkin = uiSkin;

            _bCanScroll = true;
            _bIsEditor = false;
            _bIsEditingInventory = false;
            _bIsPlacingProps = false;

            _bIsEmpty = true;
            _alignment = Alignment.Top;

            _items = new UIListGameItem[(int)EItemInventory.NUM];
            for (int i = 0; i < (int)EItemInventory.NUM; ++i)
			{
                UIListGameItem item = new UIListGameItem();
                _items[i] = item;
                item._rect = new Rect2(0, 0, 48, 48);
                item._numItems = 0;
                item._userData = i;
                AddWidget(item);
			}

            _items[(int)EItemInventory.Bomb]._texture = (int)ETextures.Items_Explosive;
            _items[(int)EItemInventory.Bomb]._uvs = new Microsoft.Xna.Framework.Rectangle(0, 0, 128, 152);
            _items[(int)EItemInventory.Bomb]._rect = new Rect2(0, 0, 48, 56);

            _items[(int)EItemInventory.Balloon]._texture = (int)ETextures.Items_Balloon;
            _items[(int)EItemInventory.Balloon]._uvs = new Microsoft.Xna.Framework.Rectangle(0, 0, 128, 128);

            _items[(int)EItemInventory.Wheel]._texture = (int)ETextures.Items_Wheel;
            _items[(int)EItemInventory.Wheel]._uvs = new Microsoft.Xna.Framework.Rectangle(0, 0, 128, 128);

            _items[(int)EItemInventory.Rope]._texture = (int)ETextures.Items_Rope;
            _items[(int)EItemInventory.Rope]._uvs = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 74);

            _items[(int)EItemInventory.Cog]._uvs = new Microsoft.Xna.Framework.Rectangle(0, 0, 128, 128);
            _items[(int)EItemInventory.Cog]._texture = (int)ETextures.Items_Gear;

            _items[(int)EItemInventory.Diamond]._uvs = new Microsoft.Xna.Framework.Rectangle(0, 0, 32, 32);
            _items[(int)EItemInventory.Diamond]._texture = (int)ETextures.Items_Diamond;
        }


        public override void OnItemSelected(UIList.Item selectedItem, UIListEvent evt)
        {
            Camera2D cam = _game._camera;

            Vector2 pos;
            if (!evt._bDraggedOut)
                pos = cam.ScreenCenter();
            else
            {
                if (_bIsEditingInventory)
                    return;

                cam.ScreenToWorld(out pos, evt._screenLocation);
            }
            _newlySpawned = null;
            ESounds sound = ESounds.EditGeneric;
            EItemInventory itemType = (EItemInventory)selectedItem._userData;
            switch (itemType)
            {
                case EItemInventory.Bomb:
                    {
                        Bomb bomb = new Bomb(_game);
                        _newlySpawned = _game._gameManager.AddUserActor(bomb);
                        bomb.Create(pos);
                        _game._level.AddActor(bomb);
                        _inventory._numItems[(int)EItemInventory.Bomb]--;
                        sound = ESounds.EditBomb;
                    }
                    break;
                case EItemInventory.Balloon:
                    {
                        Balloon balloon = new Balloon(_game);
                        _newlySpawned = _game._gameManager.AddUserActor(balloon);
                        balloon.Create(pos, 0);
                        _game._level.AddActor(balloon);
                        _inventory._numItems[(int)EItemInventory.Balloon]--;
                    }
                    break;
                case EItemInventory.Bar:
                    {
                        Bar bar = new Bar(_game, true);
                        _newlySpawned = _game._gameManager.AddUserActor(bar);
                        float defaultLength = -Math.Min(100 / cam._scale, Bar.MaxLength);
                        bar.Create(pos, pos + new Vector2(defaultLength, 0), null, null, 6f);
                        _game._level.AddActor(bar);
                        _inventory._numItems[(int)EItemInventory.Bar]--;
                    }
                    break;
                case EItemInventory.Rope:
                    {
                        Bar rope = new Bar(_game, false);
                        _newlySpawned = _game._gameManager.AddUserActor(rope);
                        float defaultLength = -Math.Min(100 / cam._scale, Bar.MaxLength);
                        rope.Create(pos, pos + new Vector2(defaultLength, 0), null, null, 6f);
                        _game._level.AddActor(rope);
                        _inventory._numItems[(int)EItemInventory.Rope]--;
                        sound = ESounds.EditRope;
                    }
                    break;
                case EItemInventory.Cog:
                    {
                        Wheel wheel = new Wheel(_game, true);
                        _newlySpawned = _game._gameManager.AddUserActor(wheel);
                        wheel.Create(pos, 0);
                        _inventory._numItems[(int)EItemInventory.Cog]--;
                        sound = ESounds.EditWheel;
                    }
                    break;
                case EItemInventory.Wheel:
                    {
                        Wheel wheel = new Wheel(_game, false);
                        _newlySpawned = _game._gameManager.AddUserActor(wheel);
                        wheel.Create(pos, 0);
                        wheel._bIsSelectable = true;
                        _inventory._numItems[(int)EItemInventory.Wheel]--;
                        sound = ESounds.EditWheel;
                    }
                    break;
            }

            UpdateUsingInventory(_inventory, false);
            AudioDevice.Play(sound);

            if (!evt._bDraggedOut)
                _newlySpawned = null;
        }

        public void AddItemQuantity(Actor actor, int quantity)
        {
            switch ((ActorType)actor._actorType)
            {
                case ActorType.Bomb:
                    _inventory._numItems[(int)EItemInventory.Bomb] += quantity;
                    break;

                case ActorType.Bar:
                    Bar bar = (Bar)actor;
                    if (bar._bCollide)
                        _inventory._numItems[(int)EItemInventory.Bar] += quantity;
                    else
                        _inventory._numItems[(int)EItemInventory.Rope] += quantity;
                    break;

                case ActorType.Balloon:
                    _inventory._numItems[(int)EItemInventory.Balloon] += quantity;
                    break;

                case ActorType.Wheel:
                    Wheel wheel = (Wheel)actor;
                    if (wheel._bIsGear)
                        _inventory._numItems[(int)EItemInventory.Cog] += quantity;
                    else
                        _inventory._numItems[(int)EItemInventory.Wheel] += quantity;
                    break;

                case ActorType.CircularSaw:
                    break;

                case ActorType.Shuttle:
                    break;

                default:
                    break;
            }

            UpdateUsingInventory(_inventory, false);
        }

        public void FillWithEditorInventory()
        {
        }

        public void UpdateUsingInventory(Inventory inventory, bool bForce)
        {
            _inventory = inventory;
            if (!this._bIsEditor || bForce)
            {
                for (int i = 0; i < (int)EItemInventory.LastGame; i++)
                {
                    _items[i]._numItems = inventory._numItems[i];
                }

                for (int i = (int)EItemInventory.Diamond; i < (int)EItemInventory.NUM; i++)
                {
                    _items[i]._numItems = 0;
                }
            }

            UpdatePosition();
        }

        public void BuildInventory(Inventory inventory)
        {
            for (int i = 0; i < (int)EItemInventory.LastGame; i++)
                inventory._numItems[i] = _items[i]._numItems;
        }

        void UpdatePosition()
        {
             int numItems = 0;
             for (int i = 0; i < (int)EItemInventory.NUM; ++i)
             {
                 _items[i]._bEnabled = (_bIsEditingInventory && i < (int)EItemInventory.LastGame) || _items[i]._numItems > 0;
                 numItems += _items[i]._numItems;
             }
                 bool bWasEmpty = _bIsEmpty;
                 _bIsEmpty = (numItems == 0);
                 if (_bIsEmpty != bWasEmpty)
                 {
                     _startBlendTime = _game._absoluteTime;

                     if (_bIsEditingInventory)
                         _targetPos = UIListGameItems.panelVisibleLarge;
                     else if (_bIsEmpty)
                         _targetPos = UIListGameItems.panelHidden;
                     else
                         _targetPos = UIListGameItems.panelVisible;
                 }

        }

        void EnableEditionMode(bool bEnable)
        {
        }

        public override void Draw(ResourceManager resourceManager)
        {
            if (!_bEnabled)
                return;

            // Draw as if it were a square
            float width = _rect._size.X;
            _rect._size.X = 128;
            
            _bgSkin.RenderBg(_rect, resourceManager);
            base.Draw(resourceManager);

            _rect._size.X = width;
        }
    }




    public class Camera2D : Camera
    {

        public Rect2 _boundaries;
        public Vector2 _pos, _targetPos, _lastPos, _size;
        public float _mirror, _scale, _speed;


        // Blend between portrait and landscape
        public float _orientationAnimationTime;
        public float _orientationAngle;
        public float _orientationAngleTarget;

        public bool _bRenderUI;
        public bool _bIsShaking;
        public float _shakeAmplitude, _shakeTime;
        public Vector2 _shakeDisplacement;


        public Camera2D()
        {
            _speed = 0;
            _boundaries = new Rect2(0, 0, 1024, 1024);
            _scale = 1.0f;
            _bRenderUI = true;

            _bIsShaking = false;
            _shakeAmplitude = 0;
            _shakeTime = 0;
            _shakeDisplacement = new Vector2(0, 0);

            _orientationAngle = _orientationAngleTarget = 0;
            _orientationAnimationTime = 10;
        }

        public void UpdateTarget(Vector2 tarPos, Vector2 tarVel)
        {

        }

        public void Update(float deltaTime)
        {
            if (_bIsShaking)
                Shake(deltaTime);

            SetOrthoMatrix(0, _size.X, _size.Y, 0, -1, 1);

            Vector2 targetPos = _pos + _shakeDisplacement;
            Matrix translation = Matrix.CreateTranslation(-targetPos.X, -targetPos.Y, 0);
            Matrix scaling = Matrix.CreateScale(_scale, _scale, 1);
            UpdateViewMatrix(out _viewMatrix);

            _viewMatrix = translation * scaling * _viewMatrix;
        }

        public void Round(ref float value)
        {
            if (Math.Abs(value) < 0.0001f)
                value = 0;

            if (Math.Abs(1 - value) < 0.0001f)
                value = 1;
        }

        public void UpdateViewMatrix(out Matrix mOut)
        {
            float remainingTime = 0.5f - Math.Max(_orientationAnimationTime, 0);
            float t;
            if (remainingTime > 0.033333335f)
            {
                t = MathHelper.Clamp(0.033333335f / remainingTime, 0, 1);
            }
            else
                t = 1;

            _orientationAngle = MathHelper.Lerp(_orientationAngle, _orientationAngleTarget, t);
            if (Math.Abs(t - 1) < 0.001f)
                _orientationAngle = (float)Math.Round(_orientationAngle);

            Matrix centerToOrigin;
            Matrix.CreateTranslation(-this._size.X * 0.5f, -this._size.Y * 0.5f, 0f, out centerToOrigin);
            Matrix rotation;
            Matrix.CreateRotationZ(MathHelper.ToRadians(this._orientationAngle), out rotation);
            Matrix centeredRotation;
            Matrix.Multiply(ref centerToOrigin, ref rotation, out centeredRotation);
            float offsetX = 0f;
            float offsetY = 0f;
            Matrix originToCenter;
            Matrix.CreateTranslation((this._size.X * 0.5f) + offsetX, (this._size.Y * 0.5f) + offsetY, 0f, out originToCenter);
            Matrix.Multiply(ref centeredRotation, ref originToCenter, out mOut);

            Round(ref mOut.M11);
            Round(ref mOut.M12);
            Round(ref mOut.M13);
            Round(ref mOut.M21);
            Round(ref mOut.M22);
            Round(ref mOut.M23);
            Round(ref mOut.M31);
            Round(ref mOut.M32);
            Round(ref mOut.M33);
        }

        public void Scroll(Vector2 dir)
        {
            _lastPos = _pos;
            _pos = _pos + dir;
        }

        public void Teleport(Vector2 tarPos, float scale)
        {
            if(scale > 0)
                _scale = scale;
            Vector2 pos = new Vector2(tarPos.X - _size.X * 0.5f / _scale, tarPos.Y - _size.Y * 0.5f / _scale);
            _targetPos = _lastPos = _pos = pos;
            Update(0);
        }

        public void Teleport(Vector2 tarPos)
        {
            Teleport(tarPos, 0);
        }

        public void SetScale(float scale)
        {
            Vector2 screenCenter = ScreenCenter();
            _scale = scale;
            Vector2 pos = new Vector2(screenCenter.X  - _size.X * 0.5f / _scale, screenCenter.Y - _size.Y * 0.5f / _scale);
            _targetPos = _lastPos = _pos = pos;
            Update(0);
        }

        public void ScreenToWorld(out Vector2 world, Vector2 screen)
        {
            world = screen / _scale + _pos;
        }

        public void WorldToScreen(out Vector2 screen, Vector2 world)
        {
            screen = (world - _pos) * _scale;
        }

        public void Film(Rectangle filmingRect)
        {
            Vector2 middle = new Vector2(filmingRect.Center.X, filmingRect.Center.Y);
            float ratioWidth = _size.X / filmingRect.Width;
            float ratioHeight = _size.Y / filmingRect.Height;
            float scale = Math.Min(ratioWidth, ratioHeight);
            Teleport(middle, scale);
        }

        public void ComputeWorldWindow(ref Rectangle window)
        {
            window.X = (int)_pos.X;
            window.Y = (int)_pos.Y;
            window.Width = (int)(_size.X / _scale);
            window.Height = (int)(_size.Y / _scale);
        }
        public Vector2 ScreenCenter()
        {
            return _pos + _shakeDisplacement + _size * 0.5f / _scale;   
        }
        
        public Vector2 Pos()
        { 
            return _pos + _shakeDisplacement; 
        }

        public void GenerateShake(float amplitude)
        {
            _bIsShaking = true;
            _shakeTime = 0;
            _shakeAmplitude = amplitude;
        }

        public void Shake(float deltaTime)
        {
            _shakeTime += deltaTime;
            _shakeDisplacement.X = _shakeAmplitude * (float)Math.Cos(_shakeTime * 20);
            _shakeDisplacement.Y = _shakeAmplitude * (float)Math.Sin(_shakeTime * 17);

            float remainingTime = Math.Max(0.8f - _shakeTime, 0);
            float t;
            if (remainingTime > deltaTime)
            {
                t = MathHelper.Clamp(deltaTime / remainingTime, 0, 1);
            }
            else
            {
                _bIsShaking = false;
                t = 1;
            }            

            _shakeAmplitude = MathUtils.Lerp(_shakeAmplitude, 0, t);
        }


        public void Copy(ref Camera2D dest)
        {
            dest._boundaries = new Rect2(_boundaries);
            dest._pos = new Vector2(_pos.X, _pos.Y);
            dest._targetPos = new Vector2(_targetPos.X, _targetPos.Y);
            dest._lastPos = new Vector2(_lastPos.X, _lastPos.Y);
            dest._size = new Vector2(_size.X, _size.Y);
            dest._mirror = _mirror;
            dest._scale = _scale;
            dest._speed = _speed;
        }


    }

    public class ProfileManager
    {
        public ProfileManager() { }
    }

    public class RectComponent : PhysicsComponent
    {
	    public Box2 _box;

	    public RectComponent(){}

	    public override void SetTransform(Vector2 center, float angle)
	    {
		    _xf._angle = angle;
            _xf._position = center;

            if (_body != null)
                _body.SetTransform((Physics.world2PhyScale * center), angle);
	    }

        public void UpdateFromBody()
        {
            if (_body == null)
                return;

            _xf._angle = _body.GetAngle();
            Vector2 pos = _body.GetPosition() * Physics.phy2WorldScale;
            SetTransform(pos, _xf._angle);
        }

        public override void BeginDestroy()
        {
	        if(_body == null)
		        return;

	        Joint[] joints = new Joint[4];
	        
	        int jointCount = 0;
	        for(JointEdge jointEdge = _body.GetJointList(); jointEdge != null; )
	        {
		        JointEdge next = jointEdge.Next;
		        Joint j = jointEdge.Joint;
		        if(j.JointType != JointType.Pulley)
                {
                    jointEdge = next;
			        continue;
                }

                int i = 0;
		        for(; i < jointCount ; ++i)
		        {
			        if(joints[i] == j)
				        break;
		        }

		        if(i == jointCount && jointCount < 4)
			        joints[jointCount++] = j;
                jointEdge = next;
	        }
	        for(int i = 0; i < jointCount ; ++i)
		        Physics.GetInstance()._world.DestroyJoint(joints[i]);
        }

        public void CreateBody(Box2 box, bool bIsDynamic, FixtureDef inPolyDef)
        {
	        _box = box;
	        BodyDef bodyDef = new BodyDef();
            bodyDef.active = true;
            bodyDef.type = bIsDynamic ? BodyType.Dynamic : BodyType.Static;

	        _body = Physics.GetInstance()._world.CreateBody(bodyDef);

	        FixtureDef fixtureDef = new FixtureDef();
            if (inPolyDef != null)
                fixtureDef = inPolyDef;
            else
            {
		        fixtureDef.density = 5.0f;
		        fixtureDef.friction = 0.3f;
		        fixtureDef.restitution = 0.5f;
	        }

            if (_box._extent.X < 1)            
                _box._extent.X = 1;  
            
            if (_box._extent.Y < 1)
                _box._extent.Y = 1;

            
	        PolygonShape boxShape = new PolygonShape();
	        boxShape.SetAsBox((_box._extent.X) * Physics.world2PhyScale, (_box._extent.Y) * Physics.world2PhyScale);
	        fixtureDef.shape = boxShape;
	        _body.CreateFixture(fixtureDef);
        }

        public Rect2 GetRect2()
        {
	        return new Rect2(-_box._extent.X, -_box._extent.Y, 2 * _box._extent.X, 2 * _box._extent.Y);
        }

    }
}
