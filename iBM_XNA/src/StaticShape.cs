/*
 * Turns a polygon from a StaticShapeDef into two things: a render mesh, built by CreateShape, and
 * triangular fixtures on a physics body, built by CreateBody. Both triangulate the same vertices.
 * Serialize reads or writes the position, shape flags and vertices, and PostLoad then builds the
 * body and the mesh. StaticShapeCreator runs Serialize and then PostLoad to make a ready shape
 * from an archive.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;


using Box2D.XNA;

namespace iBM_XNA
{
    public class StaticShape : Actor
    {
        public StaticShapeDef _shapeDef;
        public StaticShapeRenderData _models;
        public int _primitiveType;

        public Vector2 _pos;
        public bool _bIsDynamic;

        public StaticShape(Game1 game) : base(game)
        {
            _shapeDef = new StaticShapeDef();
            _models = new StaticShapeRenderData();
            _physicsComponent = new PhysicsComponent();
            _actorType = (int)ActorType.StaticShape;
        }

        ~StaticShape()
        {
        }

        /// <summary>
        /// Builds the render mesh only.
        /// </summary>
        public void CreateShape(StaticShapeDef shapeDef)
        {
            // The triangle buffer is sized at three per vertex; TriangulatePolygon reports the
            // real count through numTris.
            int numTris = shapeDef._vertexCount * 3;
            Triangle[] tris = new Triangle[numTris];

            bool bResult = Triangle.TriangulatePolygon(shapeDef._vertices, shapeDef._vertexCount, ref tris, out numTris);

            if (bResult)
            {
                StaticShapeDef newShapeDef = shapeDef;
                // Each triangle adds three render vertices, so a quad that yields 2 triangles
                // gives a mesh of 6 vertices.
                newShapeDef._vertexCount = numTris * 3;
                newShapeDef._vertices = new Vector2[newShapeDef._vertexCount];
                newShapeDef._bOwnVertices = 1;

                for (int i = 0; i < numTris; ++i)
                {
                    // Corners are taken in order 0, 2, 1, which reverses each triangle's winding
                    // compared with the order CreateBody uses.
                    newShapeDef._vertices[i * 3] = new Vector2(tris[i].x[0], tris[i].y[0]);
                    newShapeDef._vertices[i * 3 + 1] = new Vector2(tris[i].x[2], tris[i].y[2]);
                    newShapeDef._vertices[i * 3 + 2] = new Vector2(tris[i].x[1], tris[i].y[1]);
                }

                // When triangulation fails, no mesh is built.
                _models.Create(newShapeDef);

                return;
            }
        }

        /// <summary>
        /// Reuses an existing body if there is one. One fixture is added per triangle, with
        /// density, friction and restitution chosen by the dynamic flag.
        /// </summary>
        public void CreateBody(StaticShapeDef shapeDef)
        {
            Box2D.XNA.BodyDef bodyDef = new Box2D.XNA.BodyDef();
            if (_physicsComponent._body == null)
            {
                _physicsComponent._body = Physics.GetInstance()._world.CreateBody(bodyDef);
            }
            _physicsComponent._body.SetUserData(this);
            _bIsDynamic = !(shapeDef._bIsDynamic == 0);

            FixtureDef fixtureDef = new FixtureDef();

            PolygonShape polyShape = new PolygonShape();
            fixtureDef.shape = polyShape;
            
            if (shapeDef._bIsDynamic != 0)
            {
                fixtureDef.density = 0.5f;
                fixtureDef.friction = 0.1f;
                fixtureDef.restitution = 0.4f;
            }
            else
            {
                fixtureDef.density = 1.0f;
                fixtureDef.friction = 0.15f;
                fixtureDef.restitution = 0.4f;
            }

            int numTris = shapeDef._vertexCount * 3;
            Triangle[] tris = new Triangle[numTris];

            bool bResult = Triangle.TriangulatePolygon(shapeDef._vertices, shapeDef._vertexCount, ref tris, out numTris);

            if (bResult)
            {
                for (int i = 0; i < numTris; ++i)
                {
                    // Triangles with an area of 0.0001 or less are skipped, so no fixture is built
                    // from a degenerate sliver.
                    if (tris[i].ComputeArea() > 0.0001f)
                    {
                        Vector2[] vertices = new Vector2[3];
                        vertices[0] = Physics.world2PhyScale * new Vector2(tris[i].x[0], tris[i].y[0]);
                        vertices[1] = Physics.world2PhyScale * new Vector2(tris[i].x[1], tris[i].y[1]);
                        vertices[2] = Physics.world2PhyScale * new Vector2(tris[i].x[2], tris[i].y[2]);
                        // The same shape and fixture definition are reset before each
                        // CreateFixture call.
                        polyShape.Set(vertices, 3);
                        _physicsComponent._body.CreateFixture(fixtureDef);
                    }
                }
            }
        }

        public void DestroyBody() 
        {
        }

        public void UpdateFromBody() 
        {
        }

        public void SetDynamic(bool bDynamic)
        {
        }

        public override void Draw(GameTime gameTime)
        {
            {
                _models.Draw(_game);

                if (_bIsDynamic)
                {
                    // Joints are drawn only for dynamic shapes.
                    _game.DrawJoints(_physicsComponent); 
                }
            }
        }

        public override Vector2 GetPosition()
        {
            return _pos;
        }

        public override void SetPosition(Vector2 position)
        {
            _pos = position;
        }

        public override void Serialize(Archive ar)
        {
            base.Serialize(ar);
            ar &= _pos;
            // The vertex count is read before the vertices, so that on load the array can be sized
            // first.
            ar.Serialize(ref _shapeDef._vertexCount);
            ar.Serialize(ref _shapeDef._color);
            ar.Serialize(ref _shapeDef._primitiveType);
            ar.Serialize(ref _shapeDef._isALoop);
            ar.Serialize(ref _shapeDef._bIsDynamic);

            if (ar.IsLoading())
            {
                _shapeDef._vertices = new Vector2[_shapeDef._vertexCount];
                _shapeDef._bOwnVertices = 1;
            }

            for (int i = 0; i < _shapeDef._vertexCount; ++i)
            {
                // Coordinates are stored as 16-bit HalfSingle values, so precision drops as they
                // grow: 1000.3 is stored as 1000.5.
                HalfSingle[] vertex = new HalfSingle[2];
                if (ar.IsSaving())
                {
                    vertex[0] = new HalfSingle(_shapeDef._vertices[i].X);
                    vertex[1] = new HalfSingle(_shapeDef._vertices[i].Y);
                }
                ar.Serialize(ref vertex[0]);
                ar.Serialize(ref vertex[1]);

                if (ar.IsLoading())
                {
                    _shapeDef._vertices[i].X = vertex[0].ToSingle();
                    _shapeDef._vertices[i].Y = vertex[1].ToSingle();
                }
            }
        }

        public override void PostLoad()
        {
            // The body and the mesh both come from the vertices that were just deserialized.
            CreateBody(_shapeDef);
            CreateShape(_shapeDef);
        }
    }

    public abstract class ActorCreator
    {
        public abstract Actor CreateInstance(Game1 game, Archive ar);
    }

    public class StaticShapeCreator : ActorCreator
    {
        public override Actor CreateInstance(Game1 game, Archive ar)
        {
            StaticShape result = new StaticShape(game);
            result.Serialize(ar);
            result.PostLoad();
            return result;
        }
    }
}
