/*
 * Holds one loaded level: its actors, view, inventory and the union of actor bounds. Read opens a
 * title stream, reads header fields gated by file version, builds each actor through the static
 * creator table indexed by actor type, then reads joints that refer back to actors by id. AddActor
 * is the single entry that assigns ids and grows the bounds. SaveState snapshots actor states, and
 * MoveToSaveState eases actors back toward that snapshot over half a second measured from
 * _moveToStateStartTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using Box2D.XNA;

namespace iBM_XNA
{
    /// <summary>
    /// Actors are owned by _actors; Dispose tears them down and empties the list.
    /// </summary>
    public class Level
    {
        private Game1 _game;
        /// <summary>
        /// Fields read only from files at or above a given version; newer files than
        /// VER_LATEST_LEVEL are rejected by Read.
        /// </summary>
        public const int VER_ENVIRONMENT = 10;
        public const int VER_VALID_LEVEL = 11;
        public const int VER_MOKI_OBESE = 12;
        public const int VER_MINE = 13;
        public const int VER_CAM_CENTER = 14;
        public const int VER_CAM_SCALE = 15;
        public const int VER_LATEST_LEVEL = 15;

        public List<Actor> _actors;
        public double _moveToStateStartTime;

        /// <summary>
        /// Static, so shared by every Level; each construction re-registers the same entries.
        /// </summary>
        public static ActorCreator[] _actorCreator;

        /// <summary>
        /// Last id handed out by AddActor; the first automatic id is 1.
        /// </summary>
        public int _currentActorId;
        string _titleName;
        uint _version;
        byte _bIsValid;
        /// <summary>
        /// A zero width marks the bounds as still empty (see AddBounds).
        /// </summary>
        public Rect2 _bounds;
        public Rect2 _view;
        // View scaling parameter. 1 represents no scaling, normal 15:9 screen area
        // 0.5 would be a view covering 2x the area, a total of 30 x 18
        public float _viewScale;
        public Inventory _inventory;
        // Environment type
        public short _environment;
        public bool _bDoReorder;

        public static void AddCreator(ActorType type, ActorCreator actorCreator)
        {
            // Indexed by ActorType, so every type value must be below ActorType.Max.
            if (_actorCreator == null)
                _actorCreator = new ActorCreator[(int)ActorType.Max];
            _actorCreator[(int)type] = actorCreator;
        }

        /// <summary>
        /// Runs before Read so that a file that fails to open or is too new still leaves a usable
        /// empty level.
        /// </summary>
        void Initialize(Game1 game)
        {
            _game = game;
            _titleName = "None";
            _view = new Rect2(0, 0, 10, 10);
            _viewScale = 1.0f;
            _bounds = new Rect2(0, 0, 0, 0);
            _inventory = new Inventory();
            _actors = new List<Actor>();
            _currentActorId = 0;
            _bDoReorder = true;

            Level.AddCreator(ActorType.Disc, new DiscCreator());
            Level.AddCreator(ActorType.Brick, new BrickCreator());
            Level.AddCreator(ActorType.Goal, new GoalCreator());
            Level.AddCreator(ActorType.Ball, new BallCreator());
            Level.AddCreator(ActorType.Bonus, new BonusCreator());
            Level.AddCreator(ActorType.Prop, new PropCreator());
            Level.AddCreator(ActorType.Sign, new SignCreator());
            Level.AddCreator(ActorType.StaticShape, new StaticShapeCreator());
            Level.AddCreator(ActorType.Bomb, new BombCreator());
            Level.AddCreator(ActorType.Balloon, new BalloonCreator());
            Level.AddCreator(ActorType.Bar, new BarCreator());
            Level.AddCreator(ActorType.Wheel, new WheelCreator());
        }
        
        public Level(Game1 game)
        {
            Initialize(game);
        }

        public Level(Game1 game, string fileName)
        {
            Initialize(game);
            Read(fileName);
        }

        ~Level()
        {
        }

        /// <summary>
        /// Every actor gets BeginDestroy before any actor gets FinishDestroy and Dispose.
        /// </summary>
        public void Dispose()
        {
            if (_actors == null)
                return;
            foreach(Actor actor in _actors)
                actor.BeginDestroy();
            foreach (Actor actor in _actors)
            {
                actor.FinishDestroy();
                actor.Dispose();
            }   
            _actors.Clear();
        }

        /// <summary>
        /// Linear search; ids come from AddActor or, for user-created actors, from the actor
        /// itself.
        /// </summary>
        public Actor FindActorById(int id)
        {
            foreach (Actor actor in _actors)
            {
                if (id == actor._id)
                    return actor;
            }
            return null;
        }

        private void SerializeJoints(Archive ar)
        {
            List<Level.JointSerialize> joints = new List<Level.JointSerialize>();
            // The list is new, so this starts at zero and the loop runs as many times as
            // ar.Serialize leaves in numJoints.
            int numJoints = joints.Count();
            ar.Serialize(ref numJoints);
            for (int i = 0; i < numJoints; ++i)
            {
                Level.JointSerialize joint = new Level.JointSerialize();
                joint._anchor = new Vector2();
                ar.Serialize(ref joint._anchor.X);
                ar.Serialize(ref joint._anchor.Y);
                ar.Serialize(ref joint._actorId);

                Actor actor = FindActorById(joint._actorId);
                // Joints naming an unknown actor id are read and dropped, keeping the stream
                // aligned.
                if(actor != null)
                {
                    // Bars build their own joint into slot 0; every other actor is pinned to the
                    // ground body with a revolute joint at the anchor.
                    if (actor._actorType == (byte)ActorType.Bar)
                    {
                        Bar bar = (Bar)actor;
                        bar._joints[0] = bar.CreateJoint(joint._anchor, bar._physicsComponent._body, null);
                    }
                    else
                    {
                        RevoluteJointDef revoluteJointDef = new RevoluteJointDef();
                        // Level units are scaled by world2PhyScale (0.05) into physics units, so an
                        // anchor of (100, 40) becomes (5, 2).
                        Vector2 world = joint._anchor * Physics.world2PhyScale;
                        revoluteJointDef.Initialize(Physics.GetInstance()._ground, actor._physicsComponent._body, world);
                        Physics.GetInstance()._world.CreateJoint(revoluteJointDef);
                    }
                }
            }
        }

        public void Read(string fileName)
        {
            try
            {
                using Stream s = TitleContainer.OpenStream(fileName);
                BinaryReader br = new BinaryReader(s);
                Archive ar = new MemoryReader(br);

                ar &= ar;
                // The version is kept so the field reads below can branch on it.
                _version = ar.Ver();
                if (ar.Ver() > Level.VER_LATEST_LEVEL)
                    return;

                ar.Serialize(ref _titleName);
                ar &= _inventory;
                
                ar.Serialize(ref _bIsValid);
                ar.Serialize(ref _view);
                // Older files keep the default scale of 1. A version 12 file, for example, reads
                // _environment but not _viewScale.
                if (ar.Ver() >= Level.VER_CAM_SCALE)
                    ar.Serialize(ref _viewScale);

                if (ar.Ver() >= Level.VER_ENVIRONMENT)
                    ar.Serialize(ref _environment);

                // Replaces the list from Initialize, so actors present before Read are dropped
                // without Dispose.
                _actors = new List<Actor>();
                int numActorsToLoad = _actors.Count;

                ar.Serialize(ref numActorsToLoad);

                // Actors are created in file order, so automatic ids follow that order: the third
                // actor loaded gets id 3.
                for (int actorIndex = 0; actorIndex < numActorsToLoad; actorIndex++)
                {
                    if (ar.IsLoading())
                    {
                        ushort actorType = 0;
                        ar.Serialize(ref actorType);
                        // Without a creator the piece's bytes cannot be skipped, so loading stops
                        // and keeps only the pieces read so far, with no joints.
                        if (actorType >= _actorCreator.Count() || _actorCreator[actorType] == null)
                            return;

                        Actor actor = _actorCreator[actorType].CreateInstance(_game, ar);

                        AddActor(actor);
                    }
                }

                // Joints come last because they look actors up by id.
                SerializeJoints(ar);
            }
            catch (FileNotFoundException)
            {
            }
        }

        public void AddActor(Actor actor)
        {
            // The same reference added twice is ignored, so it neither takes a new id nor changes
            // the bounds again.
            foreach (Actor act in _actors)
            {
                if (act == actor)
                    return;
            }
            _actors.Add(actor);
            if (!actor._bIsUserCreated)
                actor._id = (ushort)(++_currentActorId);

            if (actor._actorType == (byte)ActorType.Brick)
            {
                // The brick rect is offset by its box center to place it in level space.
                Brick myBrick = (Brick)actor;
                Rect2 brickRect = myBrick.GetRect2();
                brickRect._origin += myBrick._box._center;
                AddBounds(ref brickRect);
            }
            else if (actor._actorType == (byte)ActorType.Disc)
            {
                Disc myDisc = (Disc)actor;
                Vector2 loc = myDisc.GetPosition();
                float radius = myDisc.GetRadius();
                // Square around the disc centre: position (3, 4) with radius 1 gives origin (2, 3)
                // and size 2 by 2.
                Rect2 discRect = new Rect2(loc.X - radius, loc.Y - radius, 2f * radius, 2f * radius);
                AddBounds(ref discRect);
            }
            else if (actor._actorType == (byte)ActorType.StaticShape)
            {
                StaticShape staticShape = (StaticShape)actor;
                // Static shapes without model bounds do not affect the level bounds.
                if (staticShape._models._bounds != null)
                    AddBounds(ref staticShape._models._bounds);
            }
        }

        public void AddBounds(ref Rect2 rect)
        {
            // The first rect replaces the empty bounds instead of being unioned with the zero rect
            // at the origin.
            if (_bounds._size.X == 0)
                _bounds = rect;
            else
                _bounds.Union(ref rect);
        }

        public void RemoveActor(Actor actorToRemove)
        {
            foreach (Actor actor in _actors)
            {
                if (actor == actorToRemove)
                {
                    _actors.Remove(actor);
                    // Stopping right after Remove avoids continuing a foreach over a list that has
                    // just changed, which would throw.
                    break;
                }
            }
        }

        public void SaveState()
        {
            foreach (Actor act in _actors)
            {   
                // Bars and bombs keep their snapshots in their own fields; all other actors use
                // _savedState.
                if (act._actorType == (byte)ActorType.Bar)
                {
                    Bar bar = (Bar)act;
                    ActorState state = bar._savedBarState;
                    bar.SaveState(ref state);
                } 
                else if (act._actorType == (byte)ActorType.Bomb)
                {
                    Bomb bomb = (Bomb)act;
                    bomb.SaveState(ref bomb._savedBombState);
                }
                else
                {   
                    // Note: Passing reference obviates the need to recopy to the parameter after the call.
                    // Use of qualifier.
                    act.SaveState(ref act._savedState);
                }
            }
        }

        public bool MoveToSaveState(double time, float deltaTime)
        {
            // Seconds since the rewind began, never negative; the rewind lasts 0.5 seconds in
            // total.
            float actualTime = (float)Math.Max(time - _moveToStateStartTime, 0);
            float moveToStateTime = 0.5f - actualTime;
            float fraction = 1.0f;
            // Runs while more than one frame remains, or for the frame that ends near zero. With
            // 0.3 elapsed and deltaTime 0.05, 0.2 remains and fraction is 0.25. With 0.03
            // remaining, the value is raised to 0.05 so fraction is 1 and actors land exactly.
            // Once the remainder is deltaTime or less below zero, it returns false.
            if (moveToStateTime > deltaTime || Math.Abs(moveToStateTime) < deltaTime)
            {
                if (moveToStateTime < deltaTime)
                    moveToStateTime = deltaTime;
                fraction = MathHelper.Clamp(deltaTime / moveToStateTime, 0, 1);
                foreach (Actor act in _actors)
                {
                    if (act._actorType == (byte)ActorType.Bar)
                    {
                        Bar bar = (Bar)act;
                        ActorState state = bar._savedBarState;
                        bar.MoveToState(ref state, fraction);
                    }
                    else if (act._actorType != (byte)ActorType.Bomb)
                    {
                        if(!act._bIsStatic)
                            act.MoveToState(ref act._savedState, fraction);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joint record read from the file; resolved to an actor by _actorId.
        /// </summary>
        public class JointSerialize
        {
            public Vector2 _anchor;
            public int _actorId;
        }
    }
}
