/*
 * Turns a placed actor into a fixed-size record of ids, positions and packed attachment data,
 * which can be written or read in binary and turned back into an actor. The Actor constructor
 * copies from the actor's saved state, first asking the actor to save itself when that state is
 * not marked valid. Write and Read move the same fields in the same order. For bombs, bars,
 * balloons and wheels, Create builds a new actor of the recorded type, fills its saved state from
 * the record, takes one matching item from the inventory and hands the actor to the game manager.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using System.IO;


namespace iBM_XNA
{
    class SavedItem
    {
        public int type;
        public int subId;
        public int idInLevel;

        public float start_x;
        public float start_y;

        public float end_x;
        public float end_y;

        public float angle;
        public float time;
        /// <summary>
        /// Two actor ids are packed here: the first in the low 16 bits and the second in the high
        /// 16 bits. Ids 5 and 7 give 5 | (7 &lt;&lt; 16) = 458757.
        /// </summary>
        public int attachedActors;
        /// <summary>
        /// The two anchor indices are packed the same way as attachedActors, so each one must fit
        /// in 16 bits to survive the round trip.
        /// </summary>
        public int anchorsId;

        public SavedItem()
        {
        }

        /// <summary>
        /// subId records the variant: the Bar type for bars, the bomb type for bombs, and 1 or 0
        /// for gear or plain wheels.
        /// </summary>
        public SavedItem(Actor actor)
        {
            idInLevel = actor._id;
            type = actor._actorType;

            if (actor._actorType == (int)ActorType.Bar)
            {
                Bar bar = (Bar)actor;
                if (bar._bCollide)
                {
                    subId = (int)EBarType.Fence;
                }
                else
                {
                    subId = (int)EBarType.Line;
                }
                BarState state = bar._savedBarState;
                // When the saved state is not marked valid, SaveState fills it from the bar as it
                // is now before its fields are copied.
                if (!state._bValid)
                {
                    ActorState saveState = state;
                    bar.SaveState(ref saveState);
                }

                start_x = state._start.X;
                start_y = state._start.Y;
                end_x = state._end.X;
                end_y = state._end.Y;

                attachedActors = state._actorId[0] | (state._actorId[1] << 16);
                anchorsId = state._anchorId[0] | (state._anchorId[1] << 16);
            }
            else if (actor._actorType == (int)ActorType.Bomb)
            {
                Bomb bomb = (Bomb)actor;
                BombState state = bomb._savedBombState;
                if (!state._bValid)
                {
                    bomb.SaveState(ref state);
                }

                subId = (int)state._bombType;
                time = state._life;

                start_x = state._pos.X;
                start_y = state._pos.Y;
            }
            else if (actor._actorType == (int)ActorType.Wheel)
            {
                Wheel wheel = (Wheel)actor;
                if (wheel._bIsGear)
                {
                    subId = 1;
                }
                else 
                {
                    subId = 0;
                }
                ActorState state = wheel._savedState;
                if (!state._bValid)
                {
                    wheel.SaveState(ref state);
                }

                start_x = state._pos.X;
                start_y = state._pos.Y;
            }
            else
            {
                ActorState state = actor._savedState;
                if (!state._bValid)
                {
                    actor.SaveState(ref state);
                }

                start_x = state._pos.X;
                start_y = state._pos.Y;

                // For other actors, the angle is kept in the time field, and Create reads it back
                // from there.
                time = state._angle;
            }
        }

        /// <summary>
        /// Writes 3 ints, 6 floats and 2 ints, 44 bytes in all; Read must use exactly this order.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(type);
            writer.Write(subId);
            writer.Write(idInLevel);

            writer.Write(start_x);
            writer.Write(start_y);
            writer.Write(end_x);
            writer.Write(end_y);

            writer.Write(angle);
            writer.Write(time);
            writer.Write(attachedActors);
            writer.Write(anchorsId);
        }

        public void Read(BinaryReader reader)
        {
            type = reader.ReadInt32();
            subId = reader.ReadInt32();
            idInLevel = reader.ReadInt32();

            start_x = reader.ReadSingle();
            start_y = reader.ReadSingle();
            end_x = reader.ReadSingle();
            end_y = reader.ReadSingle();

            angle = reader.ReadSingle();
            time = reader.ReadSingle();
            attachedActors = reader.ReadInt32();
            anchorsId = reader.ReadInt32();
        }

        /// <summary>
        /// Rebuilds an actor from the record. Types with no case here, such as CircularSaw and
        /// Shuttle, create nothing and return before touching the game.
        /// </summary>
        public void Create(Game1 game, Inventory inventory)
        {
            Vector2 pos = new Vector2(start_x, start_y);
            Vector2 endPos = new Vector2(end_x, end_y);

            Actor actor = null;
            BarState state = null;

            switch ((ActorType)type)
            {
                case ActorType.Bomb:
                    actor = new Bomb(game);
                // Each created item takes one from the matching inventory count: fence bars count
                // as Bar and other bars as Rope.
                inventory._numItems[(int)EItemInventory.Bomb]--;
                break;
                case ActorType.Bar:
                Bar bar;
                if (subId == (int)EBarType.Fence)
                {
                    bar = new Bar(game, true);
                    inventory._numItems[(int)EItemInventory.Bar] --;
                }
                else 
                {
                    bar = new Bar(game, false);
                    inventory._numItems[(int)EItemInventory.Rope]--;
                }

                actor = bar;
                state = bar._savedBarState;
                state._start = pos;
                state._end = endPos;
                state._id = (ushort)idInLevel;

                // Unpacks the low and high 16 bits; 458757 gives back 5 and 7.
                state._anchorId[0] = anchorsId & 65535;
                state._anchorId[1] = (anchorsId >> 16) & 65535;

                state._actorId[0] = attachedActors & 65535;
                state._actorId[1] = (attachedActors >> 16) & 65535;
                break;
                case ActorType.Balloon:
                Balloon balloon = new Balloon(game);
                actor = balloon;
                inventory._numItems[(int)EItemInventory.Balloon]--;
                break;
                case ActorType.Wheel:
                Wheel wheel;
                if (subId == 1)
                {
                    wheel = new Wheel(game, true);
                    inventory._numItems[(int)EItemInventory.Cog]--;
                }
                else 
                {
                    wheel = new Wheel(game, false);
                    inventory._numItems[(int)EItemInventory.Wheel]--;
                }
                actor = wheel;
                break;
                case ActorType.CircularSaw:
                break;
                case ActorType.Shuttle:
                break;
            }

            if (actor != null && actor._actorType == (int)ActorType.Bomb)
            {
                Bomb bomb = (Bomb)actor;
                BombState bombState = bomb._savedBombState;

                bombState._id = (ushort)idInLevel;
                bombState._pos = pos;
                bombState._angle = 0.0f;
                bombState._life = time;
            }
            else if (actor != null && actor._actorType != (int)ActorType.Bar)
            {
                // Balloons and wheels take their position and the angle stored in time; bars are
                // set up above through their BarState.
                ActorState actorState = actor._savedState;
                actorState._id = (ushort)idInLevel;
                actorState._pos = pos;
                if (actor._actorType != (int)ActorType.Bomb)
                {
                    actorState._angle = time;
                }
                else
                {
                    actorState._angle = 0;
                }
            }
            if (actor == null)
            {
                return;
            }
            actor._bIsSelectable = true;
            // The actor is taken out of the game's component list and registered through
            // AddUserActor.
            game.Components.Remove(actor);
            game._gameManager.AddUserActor(actor);
        }
    }
}
