/*
 * Pools a fixed number of particles, spawns them at a steady rate, moves them under gravity with
 * optional sideways oscillation, ages them along size and color curves, and draws each as a
 * rotated textured quad. _particleIndices is a permutation of pool slots whose first
 * _activeParticles entries point at live particles; spawning takes the next entry and killing
 * swaps a dead entry past the end. Update runs KillParticle before SpawnParticle so slots freed
 * this frame can be reused at once. _curveSize and _curveColor are not set by the constructor and
 * are evaluated without a null check.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace iBM_XNA
{
	/// <summary>
	/// The particle emitter class handles spawning and managing several particles.
	/// </summary>

	public class ParticleEmitter
	{
		/// <summary>
		/// Preallocates every particle and an identity index map, plus buffers sized for four
		/// vertices and six indices (two triangles) per quad, then registers with the manager when
		/// one is given.
		/// </summary>
		public ParticleEmitter(ParticleManager manager, int maxParticles)
		{
			_maxParticles = maxParticles;
			_particles = new BaseParticle[_maxParticles];
			_particleIndices = new int[_maxParticles];
		    
			for(int i = 0; i < _maxParticles; i++)
			{
				_particles[i] = new BaseParticle();
				_particleIndices[i] = i;
			}
			
            _motionType = EMotionType.Gravity;
            _oscilationAmplitude = 0;  
			_emitterTime = 0;
			_spawnRate = 10;
			_oldLeftover = 0;
			_maxLifeTime = 4;
			// Added to velocity each second, so particles accelerate toward negative X.
			_emitterGravity = new Vector2(-4.0f, 0.0f);
			_bKillOnCompleted = false;
			_bAllowSpawning = true;
            _activeParticles = 0;
            _initParticle = new BaseParticle();
			_initParticle._pos = new Vector2(0, 0); 
			_initParticle._vel = new Vector2(0, 0);
			_generator = new ParticleGenerator();
            _texture = (int)ETextures.ParticleCloudOpaque;
            _uvs = new Rect2(0, 0, 1, 1);
            _bounds = new Rect2();
			_vertices = new Vector3[_maxParticles*4];
			_colors = new Vector4[_maxParticles*4];
			_texcoords = new Vector2[_maxParticles*4];
			_indices = new ushort[_maxParticles*6];
			_blendMode = 0;
			if(manager != null)
			{
				manager.AddEmitter(this);
			}
		}
		
		~ParticleEmitter()
		{

		}
		
		public void Update(float deltaTime)
		{
			KillParticle();
			SpawnParticle(deltaTime);
			// With no active particles these sentinels pass through, giving bounds origin
			// (100000,100000) and size (-200000,-200000).
			Vector2 minExtent = new Vector2(100000,100000);
			Vector2 maxExtent = new Vector2(-100000,-100000);
			
			for(int a = 0; a < _activeParticles; a++)
			{
				int index = _particleIndices[a];
				BaseParticle p = _particles[index];
				if(_motionType == EMotionType.Oscilating)
				{
					Vector2 sideDir = new Vector2(-p._vel.Y, p._vel.X);
					sideDir.Normalize();
					p._oscilationTime += deltaTime;
				    // The offset is perpendicular to velocity and repeats every pi seconds; it
				    // lives only in _deltaPos, which Draw adds, so it never accumulates into _pos.
				    p._deltaPos = sideDir*(_oscilationAmplitude*(float)System.Math.Sin(2 * p._oscilationTime));
				}
				else
				{
					p._deltaPos = new Vector2(0, 0);
				}
				
				// Position uses the velocity from before this frame's gravity is applied.
				p._pos += p._vel * deltaTime;
				p._vel += _emitterGravity * deltaTime;
				if(_motionType == EMotionType.GravityFollowDir)
				{
					p._angle = (float)System.Math.Atan2(p._vel.Y,p._vel.X)+MathHelper.PiOver2;
				}
				else
				{
					p._angle += p._angularVelocity*deltaTime;
				}
				// Curves are sampled at the age fraction from before this frame's advance.
				float relTime = p._relativeTime;
				int dummyIndex = 0;
				if(!_generator._bUseSizeCurveForInitOnly)
				{
					p._size = _curveSize.Eval(relTime, _initParticle._size, out dummyIndex);
				}
				
				if(!_generator._bUseColorCurveForInitOnly)
				{
					p._color = _curveColor.Eval(relTime, _initParticle._color, out dummyIndex);
				}
				// For example, _maxLifeTime 4 gives 0.25 per second, so after 4 seconds the
				// fraction passes 1 and the next KillParticle removes it.
				p._relativeTime += p._oneOverMaxLifeTime * deltaTime;
				minExtent.X = System.Math.Min(p._pos.X, minExtent.X);
				minExtent.Y = System.Math.Min(p._pos.Y, minExtent.Y);
				maxExtent.X = System.Math.Max(p._pos.X, maxExtent.X);
				maxExtent.Y = System.Math.Max(p._pos.Y, maxExtent.Y);
			}
			_bounds._origin = minExtent;
			_bounds._size = maxExtent - minExtent;
			_emitterTime += deltaTime;
		}
		
		/// <summary>
		/// Accumulates fractional particles across frames. With rate 10, deltaTime 0.016 and
		/// leftover 0.9: newLeftover 1.06, one spawn, leftover 0.06, and spawnTime 0.016 + 0.09 -
		/// 0.1 = 0.006 seconds of age; each later particle in the batch is 0.1 seconds younger.
		/// </summary>
		void SpawnParticle(float deltaTime)
		{
			if(!_bAllowSpawning)
				return;
			if(_spawnRate > 0)
			{
				float newLeftover = _oldLeftover + deltaTime * _spawnRate;
				int numToSpawn = (int)(System.Math.Floor(newLeftover));
				float spawnRatePerInterval = (_spawnRate > 0) ? (1 / _spawnRate) : 0;
				float spawnTime = deltaTime + _oldLeftover * spawnRatePerInterval - spawnRatePerInterval;
				newLeftover -= numToSpawn;
				int futureParticles = _activeParticles + numToSpawn;
				// When the whole batch does not fit, none of it spawns and its whole count is
				// dropped, since only the fraction is kept.
				if(futureParticles <= _maxParticles)
				{
					for(int i = 0; i < numToSpawn; i++)
					{
						float fractionOfUpdate = spawnTime - i * spawnRatePerInterval;
						ForceSpawnParticle(fractionOfUpdate);
					}
				}
				_oldLeftover = newLeftover;
			}
		}
		
		/// <summary>
		/// spawnTime is how long the particle has already existed; dividing by lifetime turns it
		/// into a starting age fraction.
		/// </summary>
		public void ForceSpawnParticle(float spawnTime)
		{
			if(_activeParticles >= _maxParticles)
				return;
				
			int spawnedParticleIndex = _particleIndices[_activeParticles];
			BaseParticle p = _particles[spawnedParticleIndex];
			float maxLifeTime = _maxLifeTime;
			p._oneOverMaxLifeTime = (maxLifeTime > 0) ? (1 / maxLifeTime) : 0;
			p._relativeTime = spawnTime * p._oneOverMaxLifeTime;
			p._oscilationTime = Rand.RandomFloat()*3.0f;

            if (_generator._spawningType == ESpawningType.Default)
            {
                p._pos.X = _initParticle._pos.X + _generator._maxPositionSize.X * Rand.RandomFloat();
                p._pos.Y = _initParticle._pos.Y + _generator._maxPositionSize.Y * Rand.RandomFloat();
                float angle = Rand.RandomFloat() * _generator._maxVelocityAngleRange;
                Matrix matrix = Matrix.CreateRotationZ(angle);
                p._vel = Vector2.TransformNormal(_initParticle._vel, matrix);
                p._angle = _generator._startingAngle + Rand.RandomFloat() * _generator._maxRangeAngle;
                p._angularVelocity = Rand.RandomFloat() * _generator._maxAngularVelocityRange;
            }
            else //Direct Arc Spawner
            {
                // Each call advances _startingAngle by _maxRangeAngle, so successive particles
                // step around a circle of radius _maxPositionSize.X, each launched along the init
                // velocity rotated by its angle.
                Matrix matrix = Matrix.CreateRotationZ(_generator._startingAngle);
                p._vel = Vector2.TransformNormal(_initParticle._vel, matrix);
                _generator._startingAngle += _generator._maxRangeAngle;
                Vector2 rightHandVector = new Vector2(1, 0);
                Vector2 rotatedRightVector = Vector2.TransformNormal(rightHandVector, matrix);
                p._pos = _initParticle._pos + rotatedRightVector * _generator._maxPositionSize.X;
                p._angle = 0;
                p._angularVelocity = 0;
            }
            int dummyIndex = 0;
			if(_generator._numSpriteUVSets > 0)
			{
                System.Random Rnd = new System.Random();
                // Picks one of the generator's sprite UV rectangles for this particle.
                int RndIndex = Rnd.Next(0, _generator._numSpriteUVSets);
                p._uvs = _generator._uvSets[RndIndex];
			}
			else
			{
				p._uvs = _uvs;
			}
			
			if(_generator._bUseColorCurveForInitOnly)
			{
				// Samples the curve at 0.5 plus half a random value, for example 0.4 gives 0.7,
				// and keeps that color for the particle's life.
				p._color = _curveColor.Eval(Rand.RandomFloat()*0.5f + 0.5f, _initParticle._color, out dummyIndex);
			}
			
			if(_generator._bUseSizeCurveForInitOnly)
			{
				p._size = _curveSize.Eval(Rand.RandomFloat()*0.5f + 0.5f, _initParticle._size, out dummyIndex);
			}
			
			_activeParticles++;
		}
		
		/// <summary>
		/// Runs a single Update over the whole duration, so all warmup spawning and motion happen
		/// in one large step.
		/// </summary>
		public void Warmup(float duration)
		{
			Update(duration);
		}
		
		/// <summary>
		/// Walks backward so the entry swapped in from the end has already been checked. With three
		/// active and slot 0 dead, entries 0 and 2 swap and the count drops to two.
		/// </summary>
		void KillParticle()
		{
			for(int a = _activeParticles - 1; a >= 0; a--)
			{
				int index = _particleIndices[a];
				BaseParticle p = _particles[index];
				if(p._relativeTime > 1.0f)
				{
					_particleIndices[a] = _particleIndices[_activeParticles - 1];
					_particleIndices[_activeParticles - 1] = index;	
					_activeParticles--;
				}
			}
		}
		
		/// <summary>
		/// Leaves every index in the array, just outside the active range.
		/// </summary>
		public void KillParticlesForced()
		{
			for(int a = _activeParticles - 1; a >= 0; a--)
			{
				int index = _particleIndices[a];
				_particleIndices[a] = _particleIndices[_activeParticles - 1];
				_particleIndices[_activeParticles - 1] = index;	
				_activeParticles--;
			}
		}
		
		public void Draw(ResourceManager resourceManager)
		{
            if (_activeParticles == 0)
				return;
			// Blend mode 0 selects non-premultiplied alpha blending; any other value selects
			// additive.
			if(_blendMode == 0)
			{
				resourceManager._game._renderUtils.SetBlendState(BlendState.NonPremultiplied);
			}
			else
			{
				resourceManager._game._renderUtils.SetBlendState(BlendState.Additive);
			}
			
			for(int a = 0; a < _activeParticles; a++)
			{
				int index = _particleIndices[a];
				BaseParticle p = _particles[index];
                Matrix matrix = Matrix.CreateRotationZ(p._angle);
                Vector2 xExtent = new Vector2(p._size.X * 0.5f, 0);
                Vector2 yExtent = new Vector2(0, p._size.Y * 0.5f);
                xExtent = Vector2.TransformNormal(xExtent, matrix);
                yExtent = Vector2.TransformNormal(yExtent, matrix);
                Vector2 position = p._pos + p._deltaPos;
                Vector2[] vertices = new Vector2[4];
                // Corners run around the quad from negative to positive half-extents in the
                // particle's rotated frame.
                vertices[0] = new Vector2(position.X - xExtent.X - yExtent.X, position.Y - xExtent.Y - yExtent.Y);
                vertices[1] = new Vector2(position.X + xExtent.X - yExtent.X, position.Y + xExtent.Y - yExtent.Y);
                vertices[2] = new Vector2(position.X + xExtent.X + yExtent.X, position.Y + xExtent.Y + yExtent.Y);
                vertices[3] = new Vector2(position.X - xExtent.X + yExtent.X, position.Y - xExtent.Y + yExtent.Y);

			    Rect2 uvs = p._uvs;
				Vector4 rgba = p._color;
				Color color = new Color(rgba.X,rgba.Y,rgba.Z,rgba.W);
				resourceManager._game._renderUtils.DrawTextureQuad(ref vertices, 4, _texture, uvs, color);
			}
		}
		
		//Emitter variables
		public float _emitterTime;
		/// <summary>
		/// Seconds; zero or less makes _oneOverMaxLifeTime zero, so particles never age and
		/// KillParticle never removes them.
		/// </summary>
		public float _maxLifeTime; //number
		/// <summary>
		/// Particles per second; zero or less stops SpawnParticle, though ForceSpawnParticle still
		/// works.
		/// </summary>
		public float _spawnRate; //number
		public Vector2 _emitterGravity;
		public bool _bKillOnCompleted;
		public bool _bAllowSpawning;
		
		//Particle variables
		public BaseParticle _initParticle;
		public ParticleGenerator _generator;
	    public InterpCurveVector2 _curveSize;
        public InterpCurveVector4 _curveColor;
        public EMotionType _motionType;
 		public float _oscilationAmplitude;
		
		//Pointers and arrays
		public BaseParticle[] _particles;
		/// <summary>
		/// Live entries are at positions below _activeParticles; the rest point at free slots.
		/// </summary>
		public int[] _particleIndices;
		
		public int  _maxParticles;
		public int _activeParticles;
		/// <summary>
		/// The fractional particle count carried from one SpawnParticle call to the next.
		/// </summary>
		public float _oldLeftover;
		/// <summary>
		/// Axis-aligned box of particle positions from the last Update, excluding oscillation
		/// offsets.
		/// </summary>
		public Rect2 _bounds;
		
		//Material variables
		public int  _texture;
		public Rect2 _uvs;
		public int _renderType;
		public int _blendMode;
		
		//Renderer temp variables	
		public Vector3[] _vertices;
		public Vector4[]  _colors;
		public Vector2[] _texcoords;
		public ushort[] _indices;
		public int _numVertices;
	}
}
