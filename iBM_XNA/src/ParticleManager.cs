#define PARTICLE_USE_INSTANCING
#define PARTICLE_USE_THREAD
#define PARTICLE_USE_THREAD_IF_CAN
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


#if PARTICLE_USE_THREAD
#endif

namespace iBM_XNA
{
    public class BaseParticle
    {
        public Vector2 _pos;
        public Vector2 _vel;
        public Vector2 _size;
        public Rect2 _uvs;
        public float _angle;
        public float _angularVelocity;
        public Vector4 _color;

        public float _relativeTime;
        public float _oneOverMaxLifeTime;
        public float _oscilationTime;

        public Vector2 _deltaPos;
    }


    public class ParticleGenerator
    {
        public Vector2 _maxPositionSize;
        public float _maxVelocityAngleRange;
        public float _startingAngle;
        public float _maxRangeAngle;
        public float _maxAngularVelocityRange;

        public bool _bUseColorCurveForInitOnly;
        public bool _bUseSizeCurveForInitOnly;

        public ESpawningType _spawningType;
        public int _numSpriteUVSets;        
        public Rect2[] _uvSets;

        public ParticleGenerator()
        {
            _maxPositionSize = new Vector2(0f, 0f);
            _maxAngularVelocityRange = 1f;
            _maxVelocityAngleRange = (float)Math.PI * 0.25f;
            _startingAngle = 0f;
            _maxRangeAngle = (float)Math.PI;
            _bUseColorCurveForInitOnly = false;
            _bUseSizeCurveForInitOnly = false;
            _spawningType = ESpawningType.Default;
            _numSpriteUVSets = 0;
            _uvSets = null;
        }    
    }


    public class ParticleManager
    {        
        public int _numEmitters;
        public List<ParticleEmitter> _emitters;
        public Game1 _game;


        public ParticleManager(Game1 game)
        {
            _game = game;       
           _emitters = new List<ParticleEmitter>();
        }

        public int AddEmitter(ParticleEmitter emitterToAdd)
        {
            int count = 0;
            foreach(ParticleEmitter emitter in _emitters)
            {                             
                if(emitterToAdd == emitter) 
                {
                    return count;                          
                }
                count++;
            }

            _emitters.Add(emitterToAdd);
            _numEmitters++;
            return _numEmitters -1;
        }

        public void RemoveEmitter(ParticleEmitter emitter)
        {
           _emitters.Remove(emitter);
            _numEmitters --;
        }


        public void Reset()
        {
           _emitters.Clear();
           _numEmitters = 0;
        }

        public void Update(float deltaTime)
        {     

            foreach(ParticleEmitter emitter in _emitters.ToArray())
            {    
                emitter.Update(deltaTime);

                if(emitter._bKillOnCompleted == true && emitter._activeParticles == 0)
                {
                    RemoveEmitter(emitter);
                }
            }   
        }

        public void Render() 
        {
            Game1 game = _game;
            Camera2D camera = game._camera;
            Vector2 cameraPos = camera._pos;
            Vector2 cameraSize = camera._size;

            foreach(ParticleEmitter emitter in _emitters)
            {    
                emitter.Draw(game._resourceManager);
            }
        }


    }



    public static class Rand
    {
          public static int RAND_LIMIT = Int16.MaxValue;
          public static Random rand = new Random(787295981);

          public static float RandomFloat()
          {
              return (float)(rand.NextDouble()*2.0 - 1.0);
          }

          public static float RandomFloat(float lo, float hi)
          {
              float k;
              k = (float) rand.NextDouble();
              k = (hi - lo) * k + lo;
              return k;
          }

    }
}
