/*
 * Holds render-side data for static level shapes. StaticShapeRenderData.Create copies a shape
 * definition's vertices and derives texture coordinates by dividing positions by 350, so the
 * texture repeats every 350 units. It tracks the axis-aligned bounds as it copies. Draw passes the
 * vertices to the render utilities as a triangle list with the ground texture, each three vertices
 * forming one triangle.
 */
using Microsoft.Xna.Framework;
using Box2D.XNA;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
namespace iBM_XNA{
	public class UISkinTiles
	{
		public Rect2[] _uvs;

		public UISkinTiles()
		{
		}
	}

	public class StaticShapeVertex {
	#region hlsl

		Vector2 x;
		Vector2 y;
		float u;
		float v;
	#endregion
	}

	public class StaticShapeRenderData {
		public Rect2 _bounds;
		public Vector2[] _position;
		public Vector2[] _textureCoordinate;
		public int _vertexCount;
		public float _cachedDepth;
		public int _texture;
		PrimitiveType _primitiveType;
		bool _isALoop;
		uint _vertexBufferId;

		
		public StaticShapeRenderData() {
			_vertexCount = 0;
			_isALoop = true;
		}
		public void Create(StaticShapeDef shapeDef) {
			_vertexCount = shapeDef._vertexCount;

			_isALoop = shapeDef._isALoop!= 0?true:false;
			_texture = shapeDef._texture;

			_position = new Vector2[_vertexCount];
			_textureCoordinate = new Vector2[_vertexCount];

			// Starting bounds lie far outside any expected vertex, so the first vertex replaces
			// them; with zero vertices the rectangle ends up with negative size.
			Vector2 minPos = new Vector2(100000000, 100000000);
			Vector2 maxPos = new Vector2(-100000000, -100000000);

			// Copy each vertex a calculate the bounds of the vertex
			//   positions as we go.
			for (int v = 0; v < _vertexCount; v++) {
				Vector2 vertex = shapeDef._vertices[v];
				_position[v] = vertex;
				// A vertex at (700,175) maps to texture coordinate (2,0.5).
				_textureCoordinate[v] = vertex / 350.0f;

				if (vertex.X < minPos.X) {
					minPos.X = vertex.X;
				}
				if (vertex.X > maxPos.X) {
					maxPos.X = vertex.X;
				}

				if (vertex.Y < minPos.Y) {
					minPos.Y = vertex.Y;
				}
				if (vertex.Y > maxPos.Y) {
					maxPos.Y = vertex.Y;
				}
			}

			_bounds = new Rect2(minPos.X, minPos.Y, maxPos.X - minPos.X,
				maxPos.Y - minPos.Y);
		}

		public void Draw(Game1 game) {
			// The count passed is _vertexCount / 3, so vertices beyond a multiple of three are not
			// drawn.
			game._renderUtils.DrawTextureTriList(ref _position, ref _textureCoordinate, _vertexCount / 3, (int)ETextures.ENV_Ground, Color.White);
		}
		public void Serialize(Archive ar) {
		}
	}
}
