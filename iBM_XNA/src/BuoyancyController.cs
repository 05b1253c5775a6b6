using Box2D.XNA;
using System;
using System.Linq;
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
    public enum EBuoyancyControllerType
    {
        eDefaultBuoyancyController,
        eMagneticBuoyancyController,
        eRepulsiveBuoyancyController,
    }
    public class BuoyancyController
    {
        Game1                       _game;

        public Vector2              normal;
        public float                offset;
        public float                density;
        public Vector2              velocity;
        public float                linearDrag;
        public float                angularDrag;
        public bool                 useDensity;
        public bool                 useWorldGravity;
        public Vector2              gravity;


        public BuoyancyController( Game1 game )
        {
            _game           = game;

            normal          = new Vector2( 0, 1 );
            velocity        = new Vector2( 0, 0 );
            useWorldGravity = true;    
            gravity         = new Vector2( 0, 0 );
        }
        float ComputeSubmergedArea( Box2D.XNA.Fixture fixture, Vector2 normal, float offset, Box2D.XNA.Transform xf, out Vector2 c )
        {
            Shape shape     = fixture.GetShape();
            
            switch( shape.ShapeType )
            {
                case( Box2D.XNA.ShapeType.Circle ):
                    {
                        CircleShape circle  = ( CircleShape )shape;
                        return ComputeSubmergedArea( circle, normal, offset, xf, out c );
                    }
                case( Box2D.XNA.ShapeType.Polygon ):
                    {
                        PolygonShape polygon = ( PolygonShape )shape;
                        return ComputeSubmergedArea( polygon, fixture.GetDensity(), normal, offset, xf, out c );
                    }
            }

            c = new Vector2( 0, 0 );

            return 0;
        }
        float ComputeSubmergedArea( CircleShape shape, Vector2 normal, float offset, Box2D.XNA.Transform xf, out Vector2 c )
        {
            Vector2 p       = Box2D.XNA.MathUtils.Multiply( ref xf, shape._p );
            float l         = -( Vector2.Dot( normal, p ) - offset );
            if( l < -shape._radius + Settings.FLT_EPSILON )
            {
                c = new Vector2( 0, 0 );
                return 0;
            }
            else if( l > shape._radius )
            {
                c =  p;
                return ( float )Math.PI * shape._radius * shape._radius;
            }
            else
            {
                float r2 = shape._radius * shape._radius;
                float l2 = l * l;
                float area = r2 * ( ( float )Math.Asin( l / shape._radius ) + ( float )Math.PI * 0.5f ) + l * ( float )Math.Sqrt( r2 - l2 );
                float com = -0.66666667f * ( float )Math.Pow( r2 - l2, 1.5f ) / area;
                
                c = new Vector2( p.X + normal.X * com, p.Y + normal.Y * com );

                return area;
            }
        }
        float ComputeSubmergedArea( PolygonShape shape, float density, Vector2 normal, float offset, Box2D.XNA.Transform xf, out Vector2 c )
        {
            // Transform plane into shape co-ordinates
            Vector2 normalL     = Box2D.XNA.MathUtils.Multiply( ref xf.R, normal );
            float offsetL       = offset - Vector2.Dot( normal, xf.Position );

            float[]       depths    = new float[ Settings.MaxPolygonVertices ];
            int            diveCount = 0;
            int intoIndex   = -1;
            int outoIndex   = -1;

            bool            bLastSubmerged  = false;
            for( int i = 0; i < shape._vertexCount; ++i )
            {
                depths[i]       = Vector2.Dot( normalL, shape._vertices[i] ) - offsetL;
                bool            isSubmerged = depths[i] < -Settings.FLT_EPSILON;
                if( i > 0 )
                {
                    if( isSubmerged )
                    {
                        if( !bLastSubmerged )
                        {
                            intoIndex = i - 1;
                            diveCount++;
                        }
                    }
                    else
                    {
                        if( bLastSubmerged )
                        {
                            outoIndex = i - 1;
                            diveCount++;
                        }
                    }
                }

                bLastSubmerged = isSubmerged;
            }

           


            switch( diveCount )
            {
                case 0:
                    {
                        if( bLastSubmerged )
                        {
                            // Completley submerged
                            MassData massData;
                            shape.ComputeMass( out massData, 1 );
                            c               = Box2D.XNA.MathUtils.Multiply( ref xf, massData.center );
                            return massData.mass;
                        }
                        else
                        {
                            // Completley dry
                            c               = new Vector2( 0, 0 );
                            return 0;
                        }
                    }
                case 1:
                    {
                        if( intoIndex == -1 )
                        {
                            intoIndex       = shape._vertexCount - 1;
                        }
                        else
                        {
                            outoIndex       = shape._vertexCount - 1;
                        }
                    }
                break;
            }

            int intoIndex2  = ( intoIndex + 1 ) % shape._vertexCount;
            int outoIndex2  = ( outoIndex + 1 ) % shape._vertexCount;

            float intoLambda                = ( 0 - depths[intoIndex] ) / ( depths[intoIndex2] - depths[intoIndex] );
            float outoLambda                = ( 0 - depths[outoIndex] ) / ( depths[outoIndex2] - depths[outoIndex] );

            Vector2 intoVec                 = new Vector2( shape._vertices[intoIndex].X * ( 1 - intoLambda ) +
                                                            shape._vertices[intoIndex2].X * intoLambda,
                                                            shape._vertices[intoIndex].Y * ( 1 - intoLambda ) +
                                                            shape._vertices[intoIndex2].Y * intoLambda );
            
            Vector2 outoVec                 = new Vector2( shape._vertices[outoIndex].X * ( 1 - outoLambda ) +
                                                            shape._vertices[outoIndex2].X * outoLambda,
                                                            shape._vertices[outoIndex].Y * ( 1 - outoLambda ) +
                                                            shape._vertices[outoIndex2].Y * outoLambda );

            // Initialize accumulator
            float area                      = 0;
            Vector2 center                  = new Vector2( 0, 0 );
            Vector2 p2                      = shape._vertices[intoIndex2];

            const float k_inv3              = 1.0f / 3.0f;

            // An awkward loop from intoIndex2+1 to outoIndex2
            int currentIndex                = intoIndex2;
            while( currentIndex != outoIndex2 )
            {
                currentIndex        = ( currentIndex + 1 ) % shape._vertexCount;

                Vector2 p3          = ( currentIndex == outoIndex2 ) ? outoVec : shape._vertices[currentIndex];

                Vector2 e1          = p2 - intoVec;
                Vector2 e2          = p3 - intoVec;

                float d          = e1.X * e2.Y - e1.Y * e2.X;
                float triangleArea  = 0.5f * d;
                area                += triangleArea;

                center              += triangleArea * k_inv3 * ( intoVec + p2 + p3 );
                p2                  = p3;
            }

            center              *=  1.0f / area;

            c                   = Box2D.XNA.MathUtils.Multiply( ref xf, center );

            return area;
        }
        public void Step()
        {
            if( useWorldGravity )
            {
                gravity             = Physics.GetInstance()._world.Gravity;
            }

            if( _game._level == null )
                return;

            foreach( Actor actor in _game._level._actors )
            {
                if( actor._physicsComponent._body != null )
                {
                    Box2D.XNA.Body body     = actor._physicsComponent._body;

                    if( body.GetType() != BodyType.Static && body.IsAwake() == true )
                    {
                        Vector2 areac               = new Vector2( 0, 0 );
                        Vector2 massc               = new Vector2( 0, 0 );
                        float area                  = 0;
                        float mass                  = 0;

                        for( Fixture fixture = body.GetFixtureList(); fixture != null; fixture = fixture.GetNext() )
                        {
                            Vector2 sc;
                            Box2D.XNA.Transform xf;
                            body.GetTransform( out xf );

                            float sarea                 = ComputeSubmergedArea( fixture, normal, offset, xf, out sc );
                            area                        += sarea;

                            areac.X                     += sarea * sc.X;
                            areac.Y                     += sarea * sc.Y;

                            float shapeDensity          = 0;
                            if( useDensity )
                            {
                                shapeDensity            = fixture.GetDensity();
                            }
                            else
                            {
                                shapeDensity            = 1;
                            }
                            mass                        += sarea * shapeDensity;

                            massc.X                     += sarea * sc.X * shapeDensity;
                            massc.Y                     += sarea * sc.Y * shapeDensity;
                        }
                        areac.X                     /= area;
                        areac.Y                     /= area;
 
                        Box2D.XNA.Transform transform;
                        body.GetTransform( out transform );

                        Box2D.XNA.MathUtils.Multiply( ref transform, areac );

                        massc.X                     /= mass;
                        massc.Y                     /= mass;

                        if( area < Settings.FLT_EPSILON )
                            continue;

                        Vector2 buoyancyForce   = -density * area * gravity;
                        body.ApplyForce( buoyancyForce, massc );

                        Vector2 dragForce   = body.GetLinearVelocityFromWorldPoint( areac ) - velocity;
                        dragForce           *= -linearDrag * area;
                        body.ApplyForce( dragForce, areac );

                        body.ApplyTorque( -body.GetInertia() / body.GetMass() * area * body.GetAngularVelocity() * angularDrag );
                    }
                }
            }
        }
    }
}
