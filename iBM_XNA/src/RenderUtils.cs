/*
 * Batches 2D drawing into three static vertex arrays and submits them to the graphics device
 * together. The arrays hold untextured filled triangles, untextured line segments, and textured
 * triangles that all share the one texture id in _texture, where -1 means no textured batch is
 * pending. Each draw call appends vertices and advances _fillCount, _lineCount or
 * _fillTextureCount, which count triangles or lines rather than vertices. FinishDrawShapes,
 * reached through Flush, draws fills, then lines, then the textured triangles, and resets every
 * count. Most fill and texture calls flush first when they switch between textured and untextured
 * work, change texture, or would pass the vertex limit, so pending geometry is drawn before the
 * new kind. Text is queued separately and drawn by FinishDrawString through the static
 * SpriteBatch.
 */
namespace iBM_XNA
{
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input.Touch;
	
	public class RenderUtils
	{
		/// <summary>
		/// Queued text request; args is null when the string is drawn as given rather than passed
		/// through string.Format.
		/// </summary>
		private struct StringData
		{
			public StringData(int x, int y, string s, object[] args)
			{
				this.x = x;
				this.y = y;
				this.s = s;
				this.args = args;
			}
			
			public int x;
			
			public int y;
			
			public string s;
			
			public object[] args;
		}
		
		public enum RenderType
		{
			
			Line,
			Solid,
			Texture,
		}
		
		public RenderType _renderType;
		
		/// <summary>
		/// Texture id of the pending textured batch, or -1 when none; it is cast to ETextures when
		/// the batch is drawn. Because it starts at 0, the first solid draw flushes, which sets it
		/// to -1.
		/// </summary>
		public int _texture;
		
		/// <summary>
		/// Number of line segments queued; each uses two slots of _vertsLines.
		/// </summary>
		public int _lineCount;
		
		/// <summary>
		/// Number of untextured triangles queued; each uses three slots of _vertsFill.
		/// </summary>
		public int _fillCount;
		
		/// <summary>
		/// Number of textured triangles queued; each uses three slots of _vertsTextureFill.
		/// </summary>
		public int _fillTextureCount;
		
		/// <summary>
		/// These three states are applied to the device at each flush and change only through the
		/// Set methods, which flush first.
		/// </summary>
		private DepthStencilState _depthState;
		
		private BlendState _blendState;
		
		private SamplerState _samplerState;
		
		public BasicEffect _simpleColorEffect;
		
		/// <summary>
		/// With both texture and vertex colour enabled, the sampled texel is multiplied by the
		/// vertex colour, so Color.White leaves the texture unchanged.
		/// </summary>
		public BasicEffect _textureEffect;
		
		private ResourceManager _resourceManager;
		
		/// <summary>
		/// Static and not set here, so it must be assigned before FinishDrawString runs.
		/// </summary>
		public static SpriteBatch _batch;
		
		public static SpriteFont _font;
		
		public GraphicsDevice _device;
		
		public bool _bDebugValue;
		
		public static int kMaxVertices = 10000;
		
		/// <summary>
		/// Capacity checks compare against this lower limit, leaving four slots of margin below the
		/// array size.
		/// </summary>
		public static int kLimitVertices = RenderUtils.kMaxVertices-4;
		
		/// <summary>
		/// The vertex arrays are static, so every RenderUtils instance writes into the same storage
		/// while keeping its own counts.
		/// </summary>
		public static VertexPositionColorTexture[] _vertsTextureFill = new VertexPositionColorTexture[RenderUtils.kMaxVertices];
		
		public static VertexPositionColor[] _vertsLines = new VertexPositionColor[RenderUtils.kMaxVertices];
		
		public static VertexPositionColor[] _vertsFill = new VertexPositionColor[RenderUtils.kMaxVertices];
		
		private System.Collections.Generic.List<RenderUtils.StringData> _stringData;
		
		public RenderUtils(GraphicsDevice device, ResourceManager resourceManager)
		{
			this._resourceManager = resourceManager;
			this._stringData = new System.Collections.Generic.List<RenderUtils.StringData>();
			this._texture = 0;
			this._renderType = RenderType.Solid;
			_device = device;
			// Defaults are no depth test, alpha blending and linear wrap sampling.
			this._depthState = DepthStencilState.None;
			this._blendState = BlendState.AlphaBlend;
			this._samplerState = SamplerState.LinearWrap;
			this._simpleColorEffect = new BasicEffect(device);
			this._simpleColorEffect.VertexColorEnabled = true;
			this._textureEffect = new BasicEffect(device);
			this._textureEffect.TextureEnabled = true;
			this._textureEffect.VertexColorEnabled = true;
		}
		
		/// <summary>
		/// Appends a closed outline as count line segments, each vertex joined to the next and the
		/// last back to the first; for count 3 that is 0-1, 1-2, 2-0. It neither flushes nor checks
		/// capacity.
		/// </summary>
		public void DrawPolygon(ref Vector2[] vertices, int count, Color color)
		{
			for (int i = 0; i < (count-1); i++)
			{
				_vertsLines[this._lineCount * 2].Position = new Vector3(vertices[i], 0f);
				_vertsLines[this._lineCount * 2].Color = color;
				_vertsLines[(this._lineCount * 2) + 1].Position = new Vector3(vertices[i + 1], 0f);
				_vertsLines[(this._lineCount * 2) + 1].Color = color;
				this._lineCount++;
			}
			_vertsLines[this._lineCount * 2].Position = new Vector3(vertices[count-1], 0f);
			_vertsLines[this._lineCount * 2].Color = color;
			_vertsLines[(this._lineCount * 2) + 1].Position = new Vector3(vertices[0], 0f);
			_vertsLines[(this._lineCount * 2) + 1].Color = color;
			this._lineCount++;
		}
		
		/// <summary>
		/// Flushes a pending textured batch, then fills without outline; the overload it calls
		/// repeats that check and adds the capacity check.
		/// </summary>
		public void DrawSolidPolygon(ref Vector2[] vertices, int count, Color color)
		{
			if (((this._texture != -1)))
			{
				this.Flush();
			}
			this.DrawSolidPolygon(ref vertices, count, color, false, color);
		}
		
		/// <summary>
		/// Here count is the number of triangles, and vertices holds three points per triangle,
		/// read in order.
		/// </summary>
		public void DrawSolidTriList(ref Vector2[] vertices, int count, Color color)
		{
			// Each triangle takes three array slots, so the batch is drawn first when this call's
			// triangles would not fit.
			if (((this._texture != -1) || ((this._fillCount + count) * 3 >= kLimitVertices)))
			{
				this.Flush();
			}
			for (int i = 0; i < count; i++)
			{
				_vertsFill[this._fillCount * 3].Position = new Vector3(vertices[i * 3], 0f);
				_vertsFill[this._fillCount * 3].Color = color;
				_vertsFill[(this._fillCount * 3) + 1].Position = new Vector3(vertices[(i * 3) + 1], 0f);
				_vertsFill[(this._fillCount * 3) + 1].Color = color;
				_vertsFill[(this._fillCount * 3) + 2].Position = new Vector3(vertices[(i * 3) + 2], 0f);
				_vertsFill[(this._fillCount * 3) + 2].Color = color;
				this._fillCount++;
			}
		}
		
		/// <summary>
		/// Here count is the number of strip vertices, giving count - 2 triangles; counts below 3
		/// add nothing.
		/// </summary>
		public void DrawSolidTriStrip(ref Vector2[] vertices, int count, Color color)
		{
			if (((this._texture != -1) || ((this._fillCount + count) * 3 >= kLimitVertices)))
			{
				this.Flush();
			}
			for (int i = 2; i < count; i++)
			{
				// The index order alternates so all triangles keep one winding: i = 2 gives 0, 2,
				// 1 and i = 3 gives 1, 2, 3.
				bool swap = ((i % 2) == 0);
				int lower = (i - 2);
				int upper = (swap ? (i) : (i - 1));
				int third = (swap ? (i - 1) : (i));
				_vertsFill[this._fillCount * 3].Position = new Vector3(vertices[lower], 0f);
				_vertsFill[this._fillCount * 3].Color = color;
				_vertsFill[(this._fillCount * 3) + 1].Position = new Vector3(vertices[upper], 0f);
				_vertsFill[(this._fillCount * 3) + 1].Color = color;
				_vertsFill[(this._fillCount * 3) + 2].Position = new Vector3(vertices[third], 0f);
				_vertsFill[(this._fillCount * 3) + 2].Color = color;
				this._fillCount++;
			}
		}
		
		/// <summary>
		/// Fills the polygon as a fan from vertex 0, giving count - 2 triangles, which covers the
		/// shape exactly only when it is convex; a pentagon becomes 0-1-2, 0-2-3, 0-3-4.
		/// </summary>
		public void DrawSolidPolygon(ref Vector2[] vertices, int count, Color color, bool outline, Color outlineColor)
		{
			if (((this._texture != -1) || ((this._fillCount + count) * 3 >= (kLimitVertices))))
			{
				this.Flush();
			}
			// Two vertices cannot form a triangle, so they are queued as a line instead, which
			// DrawPolygon emits twice, out and back.
			if ((count == 2))
			{
				this.DrawPolygon(ref vertices, count, color);
				return;
			}
			Color fillColor = new Color(((int)(color.R)), ((int)(color.G)), ((int)(color.B)), ((int)(color.A)));
			for (int i = 1; i < (count - 1); i++)
			{
				_vertsFill[this._fillCount * 3].Position = new Vector3(vertices[0], 0f);
				_vertsFill[this._fillCount * 3].Color = fillColor;
				_vertsFill[(this._fillCount * 3) + 1].Position = new Vector3(vertices[i], 0f);
				_vertsFill[(this._fillCount * 3) + 1].Color = fillColor;
				_vertsFill[(this._fillCount * 3) + 2].Position = new Vector3(vertices[i + 1], 0f);
				_vertsFill[(this._fillCount * 3) + 2].Color = fillColor;
				this._fillCount++;
			}
			// Outline segments go to the line batch, which FinishDrawShapes draws after fills, so
			// the outline appears on top.
			if (outline)
			{
				this.DrawPolygon(ref vertices, count, outlineColor);
			}
		}
		
		/// <summary>
		/// Fully transparent colours skip the draw, outline included; the corners are listed in
		/// order around the rectangle as a four-vertex fan.
		/// </summary>
		public void DrawSolidRect(Rect2 rect, Color color, bool outline, Color outlineColor)
		{
			if ((color.A == 0))
			{
				return;
			}
			Vector2 topLeft = new Vector2(rect._origin.X, rect._origin.Y);
			Vector2 botRight = new Vector2(rect._origin.X + rect._size.X, rect._origin.Y + rect._size.Y);
			Vector2[] points = new Vector2[4];
			points[0] = new Vector2(topLeft.X, topLeft.Y);
			points[1] = new Vector2(botRight.X, topLeft.Y);
			points[2] = new Vector2(botRight.X, botRight.Y);
			points[3] = new Vector2(topLeft.X, botRight.Y);
			this.DrawSolidPolygon(ref points, 4, color, outline, outlineColor);
		}
		
		/// <summary>
		/// rect is in local space around the pivot: each corner is scaled, rotated by angle radians
		/// about the local origin, then moved by center. With rect (-1, -1, 2, 2), scale (2, 1),
		/// angle 0 and center (10, 10), corner (-1, -1) becomes (8, 9).
		/// </summary>
		public void DrawSolidOrientedRect(Rect2 rect, Vector2 center, float angle, Vector2 scale, Color color, bool outline, Color outlineColor)
		{
			if ((color.A == 0))
			{
				return;
			}
			Matrix rotMatrix = Matrix.CreateRotationZ(angle);
			Matrix scaleMatrix = Matrix.CreateScale(scale.X, scale.Y, 1f);
			// XNA multiplies row vectors, so scaleMatrix * rotMatrix applies the scale before the
			// rotation.
			Matrix transform = scaleMatrix * rotMatrix;
			Vector2 topLeft = new Vector2(rect._origin.X, rect._origin.Y);
			Vector2 botRight = new Vector2(rect._origin.X + rect._size.X, rect._origin.Y + rect._size.Y);
			Vector2[] points = new Vector2[4];
			points[0] = new Vector2(topLeft.X, topLeft.Y);
			points[1] = new Vector2(botRight.X, topLeft.Y);
			points[2] = new Vector2(botRight.X, botRight.Y);
			points[3] = new Vector2(topLeft.X, botRight.Y);
			for (int i = 0; (i < 4); i++)
			{
				points[i] = center + Vector2.Transform(points[i], transform);
			}
			this.DrawSolidPolygon(ref points, 4, color, outline, outlineColor);
		}
		
		/// <summary>
		/// Textured fan like DrawSolidPolygon, with texCoord[i] paired with vertices[i]; a texture
		/// change flushes first because one batch holds only one texture.
		/// </summary>
		public void DrawTexturePolygon(ref Vector2[] vertices, ref Vector2[] texCoord, int count, int texture, Color color)
		{
			if ((((this._texture != texture) || ((this._fillTextureCount + count) * 3 >= kLimitVertices))))
			{
				this.Flush();
			}
			_texture = texture;
			for (int i = 1; (i < (count - 1)); i++)
			{
				_vertsTextureFill[this._fillTextureCount * 3].Position = new Vector3(vertices[0], 0f);
				_vertsTextureFill[this._fillTextureCount * 3].TextureCoordinate = texCoord[0];
				_vertsTextureFill[this._fillTextureCount * 3].Color = color;
				_vertsTextureFill[(this._fillTextureCount * 3) + 1].Position = new Vector3(vertices[i], 0f);
				_vertsTextureFill[(this._fillTextureCount * 3) + 1].TextureCoordinate = texCoord[i];
				_vertsTextureFill[(this._fillTextureCount * 3) + 1].Color = color;
				_vertsTextureFill[(this._fillTextureCount * 3) + 2].Position = new Vector3(vertices[i + 1], 0f);
				_vertsTextureFill[(this._fillTextureCount * 3) + 2].TextureCoordinate = texCoord[i + 1];
				_vertsTextureFill[(this._fillTextureCount * 3) + 2].Color = color;
				this._fillTextureCount++;
			}
		}
		
		/// <summary>
		/// Textured counterpart of DrawSolidTriList: count triangles, each taking three entries
		/// from both vertices and texCoord.
		/// </summary>
		public void DrawTextureTriList(ref Vector2[] vertices, ref Vector2[] texCoord, int count, int texture, Color color)
		{
			if ((((this._texture != texture) || ((this._fillTextureCount + count) * 3 >= kLimitVertices))))
			{
				this.Flush();
			}
			_texture = texture;
			for (int i = 0; i < count; i++)
			{
				_vertsTextureFill[this._fillTextureCount * 3].Position = new Vector3(vertices[i * 3], 0f);
				_vertsTextureFill[this._fillTextureCount * 3].TextureCoordinate = texCoord[i * 3];
				_vertsTextureFill[this._fillTextureCount * 3].Color = color;
				_vertsTextureFill[(this._fillTextureCount * 3) + 1].Position = new Vector3(vertices[(i * 3) + 1], 0f);
				_vertsTextureFill[(this._fillTextureCount * 3) + 1].TextureCoordinate = texCoord[(i * 3) + 1];
				_vertsTextureFill[(this._fillTextureCount * 3) + 1].Color = color;
				_vertsTextureFill[(this._fillTextureCount * 3) + 2].Position = new Vector3(vertices[(i * 3) + 2], 0f);
				_vertsTextureFill[(this._fillTextureCount * 3) + 2].TextureCoordinate = texCoord[(i * 3) + 2];
				_vertsTextureFill[(this._fillTextureCount * 3) + 2].Color = color;
				this._fillTextureCount++;
			}
		}
		
		/// <summary>
		/// Converts a source rectangle in texels to texture coordinates by shifting every corner by
		/// half a texel and dividing by the texture size. For a 512 by 256 texture and src (0, 0,
		/// 64, 32), corner 0 becomes (0.5/512, 0.5/256) and corner 2 becomes (64.5/512, 32.5/256).
		/// </summary>
		public void DrawTextureQuad(ref Vector2[] vertices, int count, int texture, Rectangle src, Color color)
		{
			// Flushing and setting _texture here means the texture test in DrawTexturePolygon
			// passes, leaving only its capacity check.
			if (((this._texture != texture)))
			{
				this.Flush();
			}
			this._texture = texture;
			Vector2[] uv = new Vector2[4];
			Vector2 d = _resourceManager.GetTextureSize(((iBM_XNA.ETextures)(texture)));
			float offset = 0.5f;
			uv[0] = (new Vector2(offset + src.X, offset + src.Y) / d);
			uv[1] = (new Vector2(offset + src.X + src.Width, offset + src.Y) / d);
			uv[2] = (new Vector2(offset + src.X + src.Width, offset + src.Y + src.Height) / d);
			uv[3] = (new Vector2(offset + src.X, src.Y + offset + src.Height) / d);
			this.DrawTexturePolygon(ref vertices, ref uv, count, texture, color);
		}
		
		/// <summary>
		/// Here src is used directly as texture coordinates, with no division by texture size and
		/// no half-texel shift.
		/// </summary>
		public void DrawTextureQuad(ref Vector2[] vertices, int count, int texture, Rect2 src, Color color)
		{
			if (((this._texture != texture)))
			{
				this.Flush();
			}
			this._texture = texture;
			Vector2[] uv = new Vector2[4];
			float offset = 0f;
			uv[0] = new Vector2(offset + src._origin.X, offset + src._origin.Y);
			uv[1] = new Vector2(offset + src._origin.X + src._size.X, offset + src._origin.Y);
			uv[2] = new Vector2(offset + src._origin.X + src._size.X, offset + src._origin.Y + src._size.Y);
			uv[3] = new Vector2(offset + src._origin.X, offset + src._origin.Y + src._size.Y);
			this.DrawTexturePolygon(ref vertices, ref uv, count, texture, color);
		}
		
		/// <summary>
		/// The type of srcRect picks the quad overload: Rect2 is taken as texture coordinates,
		/// Rectangle as texels.
		/// </summary>
		public void DrawTextureRect(Rect2 rect, ETextures texture, Rect2 srcRect, Color color)
		{
			if ((color.A == 0))
			{
				return;
			}
			Vector2 topLeft = new Vector2(rect._origin.X, rect._origin.Y);
			Vector2 botRight = new Vector2(rect._origin.X + rect._size.X, rect._origin.Y + rect._size.Y);
			Vector2[] points = new Vector2[4];
			points[0] = new Vector2(topLeft.X, topLeft.Y);
			points[1] = new Vector2(botRight.X, topLeft.Y);
			points[2] = new Vector2(botRight.X, botRight.Y);
			points[3] = new Vector2(topLeft.X, botRight.Y);
			this.DrawTextureQuad(ref points, 4, ((int)(texture)), srcRect, color);
		}
		
		public void DrawTextureRect(Rect2 rect, ETextures texture, Rectangle srcRect, Color color)
		{
			if ((color.A == 0))
			{
				return;
			}
			Vector2 topLeft = new Vector2(rect._origin.X, rect._origin.Y);
			Vector2 botRight = new Vector2(rect._origin.X + rect._size.X, rect._origin.Y + rect._size.Y);
			Vector2[] points = new Vector2[4];
			points[0] = new Vector2(topLeft.X, topLeft.Y);
			points[1] = new Vector2(botRight.X, topLeft.Y);
			points[2] = new Vector2(botRight.X, botRight.Y);
			points[3] = new Vector2(topLeft.X, botRight.Y);
			this.DrawTextureQuad(ref points, 4, ((int)(texture)), srcRect, color);
		}
		
		/// <summary>
		/// Oriented like DrawSolidOrientedRect, with srcRect in texels.
		/// </summary>
		public void DrawTextureOrientedRect(Rect2 rect, Vector2 center, float angle, Vector2 scale, ETextures texture, Rectangle srcRect, Color color)
		{
			if ((color.A == 0))
			{
				return;
			}
			Matrix rotMatrix = Matrix.CreateRotationZ(angle);
			Matrix scaleMatrix = Matrix.CreateScale(scale.X, scale.Y, 1f);
			Matrix transform = scaleMatrix * rotMatrix;
			Vector2 topLeft = new Vector2(rect._origin.X, rect._origin.Y);
			Vector2 botRight = new Vector2(rect._origin.X + rect._size.X, rect._origin.Y + rect._size.Y);
			Vector2[] points = new Vector2[4];
			points[0] = new Vector2(topLeft.X, topLeft.Y);
			points[1] = new Vector2(botRight.X, topLeft.Y);
			points[2] = new Vector2(botRight.X, botRight.Y);
			points[3] = new Vector2(topLeft.X, botRight.Y);
			for (int i = 0; (i < 4); i++)
			{
				points[i] = center + Vector2.Transform(points[i], transform);
			}
			this.DrawTextureQuad(ref points, 4, ((int)(texture)), srcRect, color);
		}
		
		/// <summary>
		/// Same as the tinted overload, but always white and without the early return on zero
		/// alpha.
		/// </summary>
		public void DrawTextureOrientedRect(Rect2 rect, Vector2 center, float angle, Vector2 scale, ETextures texture, Rectangle srcRect)
		{
			Matrix rotMatrix = Matrix.CreateRotationZ(angle);
			Matrix scaleMatrix = Matrix.CreateScale(scale.X, scale.Y, 1f);
			Matrix transform = scaleMatrix * rotMatrix;
			Vector2 topLeft = new Vector2(rect._origin.X, rect._origin.Y);
			Vector2 botRight = new Vector2(rect._origin.X + rect._size.X, rect._origin.Y + rect._size.Y);
			Vector2[] points = new Vector2[4];
			points[0] = new Vector2(topLeft.X, topLeft.Y);
			points[1] = new Vector2(botRight.X, topLeft.Y);
			points[2] = new Vector2(botRight.X, botRight.Y);
			points[3] = new Vector2(topLeft.X, botRight.Y);
			for (int i = 0; (i < 4); i++) {
			  points[i] = (center + Vector2.Transform(points[i], transform));
			}
			this.DrawTextureQuad(ref points, 4, ((int)(texture)), srcRect, Color.White);
		}
		
		/// <summary>
		/// Outline of 24 segments starting at angle 0, each joining two neighbouring points on the
		/// circle; like DrawPolygon it appends lines without flushing or checking capacity.
		/// </summary>
		public void DrawCircle(Vector2 center, float radius, Color color)
		{
			const int kSegments = 24;
			const double kIncrement = ((2.0 * System.Math.PI) / kSegments);
			double theta = 0.0;
			for (int i = 0; (i < kSegments); ++i)
			{
				Vector2 v0 = (center + (radius * new Vector2(((float)(System.Math.Cos(theta))), ((float)(System.Math.Sin(theta))))));
				Vector2 v1 = (center + (radius * new Vector2(((float)(System.Math.Cos((theta + kIncrement)))), ((float)(System.Math.Sin((theta + kIncrement)))))));
				_vertsLines[this._lineCount * 2].Position = new Vector3(v0, 0f);
				_vertsLines[this._lineCount * 2].Color = color;
				_vertsLines[(this._lineCount * 2) + 1].Position = new Vector3(v1, 0f);
				_vertsLines[(this._lineCount * 2) + 1].Color = color;
				++this._lineCount;
				theta += kIncrement;
			}
		}
		
		/// <summary>
		/// Fills a 16-gon as a fan from the point at angle 0: the loop adds 14 triangles, the last
		/// ending at 15/16 of a turn, and the fan closes back to the start point.
		/// </summary>
		public void DrawSolidCircle(Vector2 center, float radius, Vector2 axis, Color color)
		{
			const int kSegments = 16;
			if ((((this._texture != -1) || ((this._fillCount + kSegments) * 3 >= kLimitVertices))))
			{
				this.Flush();
			}
			const double kIncrement = ((2.0 * System.Math.PI) / kSegments);
			double theta = 0.0;
			Color fillColor = color;
			Vector2 v0 = (center + (radius * new Vector2(((float)(System.Math.Cos(theta))), ((float)(System.Math.Sin(theta))))));
			theta += kIncrement;
			for (int i = 1; (i < (kSegments - 1)); ++i)
			{
				Vector2 v1 = (center + (radius * new Vector2(((float)(System.Math.Cos(theta))), ((float)(System.Math.Sin(theta))))));
				Vector2 v2 = (center + (radius * new Vector2(((float)(System.Math.Cos((theta + kIncrement)))), ((float)(System.Math.Sin((theta + kIncrement)))))));
				_vertsFill[this._fillCount * 3].Position = new Vector3(v0, 0f);
				_vertsFill[this._fillCount * 3].Color = fillColor;
				_vertsFill[(this._fillCount * 3) + 1].Position = new Vector3(v1, 0f);
				_vertsFill[(this._fillCount * 3) + 1].Color = fillColor;
				_vertsFill[(this._fillCount * 3) + 2].Position = new Vector3(v2, 0f);
				_vertsFill[(this._fillCount * 3) + 2].Color = fillColor;
				++this._fillCount;
				theta += kIncrement;
			}
		}
		
		public void DrawSegment(Vector2 p1, Vector2 p2, Color color)
		{
			// Each segment takes two slots, so this test counts slots rather than segments.
			if ((((this._texture != -1) || (this._lineCount * 2 >= kLimitVertices))))
			{
				this.Flush();
			}
			_vertsLines[this._lineCount * 2].Position = new Vector3(p1, 0f);
			_vertsLines[(this._lineCount * 2) + 1].Position = new Vector3(p2, 0f);
			_vertsLines[this._lineCount * 2].Color = _vertsLines[(this._lineCount * 2) + 1].Color = color;
			this._lineCount++;
		}
		
		/// <summary>
		/// Square of side size centred on p, filled without outline; size 4 puts the corners 2
		/// units either side of p.
		/// </summary>
		public void DrawPoint(Vector2 p, float size, Color color)
		{
			Vector2[] verts = new Vector2[4];
			float half = (size / 2f);
			verts[0] = (p + new Vector2(-half, -half));
			verts[1] = (p + new Vector2(half, -half));
			verts[2] = (p + new Vector2(half, half));
			verts[3] = (p + new Vector2(-half, half));
			this.DrawSolidPolygon(ref verts, 4, color, false, color);
		}
		
		/// <summary>
		/// With no args the string is drawn as given, so braces in it are not read as format items.
		/// </summary>
		public void DrawString(int x, int y, string s)
		{
			this._stringData.Add(new RenderUtils.StringData(x, y, s, null));
		}
		
		/// <summary>
		/// Formatting is deferred, so a bad format string throws a FormatException from
		/// FinishDrawString, not here.
		/// </summary>
		public void DrawString(int x, int y, string s, params object[] args)
		{
			this._stringData.Add(new RenderUtils.StringData(x, y, s, args));
		}
		
		/// <summary>
		/// Draws in a fixed order: device states, then the untextured pass with fills before lines
		/// so lines overlay fills, then the textured batch, which covers untextured geometry from
		/// the same flush. Culling is off, so triangle winding never hides geometry.
		/// </summary>
		public void FinishDrawShapes()
		{
			_device.DepthStencilState = this._depthState;
			_device.BlendState = _blendState;
			_device.RasterizerState = (RasterizerState.CullNone);
			foreach (EffectPass p in _simpleColorEffect.CurrentTechnique.Passes)
			{
				p.Apply();
				if ((_fillCount > 0))
				{
					_device.DrawUserPrimitives(PrimitiveType.TriangleList, _vertsFill, 0, _fillCount);
				}
				if ((_lineCount > 0))
				{
					_device.DrawUserPrimitives(PrimitiveType.LineList, _vertsLines, 0, _lineCount);
				}
			}
			// The sampler state matters only for the textured pass, so it is set just before it.
			_device.SamplerStates[0] = this._samplerState;
			if ((_texture != -1))
			{
				_textureEffect.Texture = _resourceManager.GetTexture(((iBM_XNA.ETextures)(_texture)));
				foreach (EffectPass texturePass in _textureEffect.CurrentTechnique.Passes)
				{
					texturePass.Apply();
					if ((_fillTextureCount > 0))
					{
						_device.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, _vertsTextureFill, 0, _fillTextureCount);
					}
				}
				// The texture is looked up by id at flush time rather than when queued; resetting
				// to -1 marks no textured batch pending.
				_texture = -1;
			}
			_fillTextureCount = _lineCount = _fillCount = 0;
		}
		
		/// <summary>
		/// Flushing first means already queued geometry is drawn with the old state; passing the
		/// same object does nothing.
		/// </summary>
		public void SetDepthStencilState(DepthStencilState depthState)
		{
			if (((this._depthState == depthState)))
			{
				return;
			}
			this.Flush();
			this._depthState = depthState;
		}
		
		public void SetBlendState(BlendState blendState)
		{
			if (((this._blendState == blendState)))
			{
				return;
			}
			this.Flush();
			this._blendState = blendState;
		}
		
		public void SetSamplerState(SamplerState samplerState)
		{
			if (((this._samplerState == samplerState)))
			{
				return;
			}
			this.Flush();
			this._samplerState = samplerState;
		}
		
		public void Flush()
		{
			this.FinishDrawShapes();
		}
		
		/* FinishDrawString can only be called after a sprite begin / sprite end */
		public void FinishDrawString()
		{
			// Each queued string is drawn with the shared font in one fixed colour, and the queue
			// is cleared afterwards.
			for (int i = 0; i < this._stringData.Count; i++)
			{
				string sToDraw = this._stringData[i].args == null ? this._stringData[i].s : string.Format(this._stringData[i].s, this._stringData[i].args);
				RenderUtils._batch.DrawString(RenderUtils._font, sToDraw, new Vector2(this._stringData[i].x, this._stringData[i].y), new Color(0.9f, 0.6f, 0.6f));
			}
			this._stringData.Clear();
		}
	}
}
