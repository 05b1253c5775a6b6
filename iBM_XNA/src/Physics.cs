using Microsoft.Xna.Framework;
using Box2D.XNA;

namespace iBM_XNA
{
    public class Physics
    {
        //Gravity
        public static Vector2 gravity = new Vector2(0.0f, 4.0f);
		/// <summary>
		/// Computed once at startup from the initial gravity: (0, 4) * 0.4 = (0, 1.6). Later
		/// changes to gravity do not update it.
		/// </summary>
		public static Vector2 waterGravity = gravity * 0.4f;

		//Scale between pixel and unit of physical engine
		public const float phy2WorldScale = 20.0f;
		/// <summary>
		/// Must stay the reciprocal of phy2WorldScale: 1 / 20 = 0.05.
		/// </summary>
		public const float world2PhyScale = 0.05f;

        public static Physics _instance = null;
		
		//Water controller to control the marble in the water
		public BuoyancyController _waterController;
		public bool _bUseWaterController;
		
		public World _world;
		public bool _bDisableUpdate;			//If true, we stop physical engine
		public Body _ground;		//Indestructible object

        public Physics() 
		{
            _bDisableUpdate = false;
        }

        //Get singleton
        public static Physics GetInstance() 
		{
            if (_instance == null) 
			{
                _instance = new Physics();
            }

            return _instance;
        }

        public void Init(Game1 game)
        {
            _bDisableUpdate = false;
			
			bool doSleep = true;		// as soom as an object don't move, object go to sleeping mode (i.e. it doesn't react to physical control until an other object collides with it.
            _world = new World(gravity, doSleep);
            _world.DestructionListener = new DestructionListener(game);
            _world.ContinuousPhysics = false;
			
			_waterController = new BuoyancyController(game);
			_waterController.useDensity = true;
			_waterController.density = 1.4f;
			_waterController.linearDrag = 0.4f;
			_waterController.angularDrag = 0.3f;
			_waterController.normal = new Vector2(0, -1);
			_waterController.offset = 100;

                //Create the object we are going to use as ground
                BodyDef bodyDef = new BodyDef();
                bodyDef.position = new Vector2(-100.0f, 0.0f);
                _ground = _world.CreateBody(bodyDef);

                //Create fixture
                PolygonShape groundShapeDef = new PolygonShape();
                // Half-extents, so the wall is 1 unit wide and spans y from -250 to 250 at x =
                // -100.
                groundShapeDef.SetAsBox(0.5f, 250);

                FixtureDef groundFixtureDef =  new FixtureDef();
                groundFixtureDef.shape = groundShapeDef;
                groundFixtureDef.density = 1.0f;
                groundFixtureDef.restitution = 0.1f;
                _ground.CreateFixture(groundFixtureDef);
        }
		
		public void Update()
		{
			if (_bDisableUpdate == true)		//Pause
				return;
			
			int velIterations = 3;
			int posIterations = 1;
			
			//We update the physical engine two time to see object faster
			for (int loop = 0; loop < 2; loop++)
			{
				// Buoyancy forces are applied before the world step so that step uses them.
				if (_bUseWaterController == true)
					_waterController.Step();
				
				// Each Update advances two steps of 1/30 s, so one call simulates 1/15 s; changing
				// the count or step size changes game speed.
				_world.Step(1.0f / 30.0f, velIterations, posIterations);
				// Forces are cleared after each step so they do not carry into the next step.
				_world.ClearForces();
			}
		}
		
        public void Reset()
        {
            _bDisableUpdate = false;
            _world.Gravity = gravity;
        }

        public void Destroy()
        {
            if (_world != null)
            {
                _world.DestroyBody(_ground);
            }

            _ground = null;
            _world = null;
        }
		
        //Used to be notified to there a destruction
        public class DestructionListener : IDestructionListener
        {
	        private Game1 _game;
	        public DestructionListener(Game1 game)
	        {
		        _game = game;
	        }

	        /// <summary>
	        /// Every user actor drops its reference to the destroyed joint.
	        /// </summary>
	        public void SayGoodbye(Joint joint)
	        {
		        foreach (Actor actor in _game._gameManager._userActors)
		        {
			        actor.Dereference(joint);
		        }
	        }

             public void SayGoodbye(Fixture fixture){}
        }
    }
}
