/*
 * Triangulates a simple polygon by ear clipping. TriangulatePolygon reverses the input order, then
 * repeatedly takes the first vertex that isEar accepts, emits its triangle, and rebuilds the
 * vertex list without it, alternating between two buffers. The last three vertices form the final
 * triangle. isEar rejects a vertex whose edges turn with a positive cross product, or whose
 * triangle contains another polygon vertex, which IsInside tests with barycentric coordinates. The
 * constructor orders corners so the cross product of the edges from the first corner is never
 * negative.
 */
using Microsoft.Xna.Framework;

namespace iBM_XNA
{
public class Triangle
{
	public float[] x;
	public float[] y;

	public Triangle(float x1, float y1, float x2, float y2, float x3, float y3) {
		x = new float[3];
		y = new float[3];

		float v1x = x2 - x1;
		float v2x = x3 - x1;
		float v1y = y2 - y1;
		float v2y = y3 - y1;

		float crossProduct = v1x * v2y - v2x * v1y;
		bool isClockwise = crossProduct > 0;

		if (isClockwise) {
			x[0] = x1;
			x[1] = x2;
			x[2] = x3;
			y[0] = y1;
			y[1] = y2;
			y[2] = y3;
		} else {
			x[0] = x1;
			x[1] = x3;
			x[2] = x2;
			y[0] = y1;
			y[1] = y3;
			y[2] = y2;
		}
	}

	public Triangle() {
		x = new float[3];
		y = new float[3];
	}

	private bool IsInside(Vector2 pt) {
		float v0x = pt.X - x[0];
		float v0y = pt.Y - y[0];
		float v1x = x[1] - x[0];
		float v1y = y[1] - y[0];
		float v2x = x[2] - x[0];
		float v2y = y[2] - y[0];

		float v2SquareMag = (v2x * v2x + v2y * v2y);
		float dot21 = (v2x * v1x + v2y * v1y);
		float dot20 = (v2x * v0x + v2y * v0y);
		float v1SquareMag = (v1x * v1x + v1y * v1y);
		float dot10 = (v1x * v0x + v1y * v0y);

		// Solves pt - p0 = a*v2 + b*v1 through the normal equations; the strict comparisons mean
		// points on an edge or corner count as outside.
		float invDenom = 1 / (v2SquareMag * v1SquareMag - dot21 * dot21);
		float a = (v1SquareMag * dot20 - dot21 * dot10) * invDenom;
		float b = (v2SquareMag * dot10 - dot21 * dot20) * invDenom;
		return (a > 0) && (b > 0) && (a + b < 1);
	}

	public float ComputeArea() {
		Vector2 origin = new Vector2(0, 0);

		float area = 0;
		Vector2 p1 = new Vector2(x[0], y[0]);
		Vector2 p2 = new Vector2(x[1], y[1]);
		Vector2 p3 = new Vector2(x[2], y[2]);

		Vector2 a = p2 - p1;
		Vector2 b = p3 - p1;

		// Signed area, positive for the order the constructor produces: (0,0),(2,0),(0,2) gives 2.
		float axb = a.X * b.Y - a.Y * b.X;
		float triArea = .5f * axb;
		area += triArea;

		return area;
	}

	public static bool isEar(int i, Vector2[] v, int numPts) {
		float dx0=0, dx1=0, dy0=0, dy1=0;
		// Out-of-range indices, or fewer than three points, never form an ear.
		if (i >= numPts || i < 0 || numPts < 3) {
			return false;
		}

		// Neighbours wrap around: for i == 0 the previous vertex is the last one, and for the last
		// vertex the next is index 0.
		int upper = (i + 1);
		int lower = (i - 1);
		if (i == 0) {
			dx0 = v[0].X - v[numPts - 1].X;
			dy0 = v[0].Y - v[numPts - 1].Y;
			dx1 = v[1].X - v[0].X;
			dy1 = v[1].Y - v[0].Y;
			lower = numPts - 1;
		} else if (i == numPts - 1) {
			dx0 = v[i].X - v[i - 1].X;
			dy0 = v[i].Y - v[i - 1].Y;
			dx1 = v[0].X - v[i].X;
			dy1 = v[0].Y - v[i].Y;
			upper = 0;
		} else {
			dx0 = v[i].X - v[i - 1].X;
			dy0 = v[i].Y - v[i - 1].Y;
			dx1 = v[i + 1].X - v[i].X;
			dy1 = v[i + 1].Y - v[i].Y;
		}

		float cross = dx0 * dy1 - dx1 * dy0;
		// A positive cross product of the incoming and outgoing edges means the vertex turns the
		// wrong way to be clipped as an ear.
		if (cross > 0) {
			return false;
		}

		Triangle myTri = new Triangle(v[i].X, v[i].Y, v[upper].X, v[upper].Y, v[lower].X, v[lower].Y);
		for (int j = 0; j < numPts; j++) {
			if (j != i && j != lower && j != upper) {
				if (myTri.IsInside(v[j])) {
					return false;
				}
			}
		}

		return true;
	}

	public static bool TriangulatePolygon(Vector2[] points, int vNum, ref Triangle[] outTriangles, out int outNumTriangles) {
		outNumTriangles = 0;
		if (vNum < 3) return false;

		int tcount = 0;

		Vector2[] pts = new Vector2[vNum];
		Vector2[] pnewPts = new Vector2[vNum];
		Vector2[] newPts = pts;
		int newPtsCount = vNum;

		for (int ii = 0; ii < vNum; ii++) {
			// Copies the points in reverse order, so the ear test's sign convention is applied to
			// the reversed winding.
			newPts[ii] = new Vector2((points[(vNum - 1) - ii]).X, (points[(vNum - 1) - ii]).Y);
		}

		while (vNum > 3) {
			int earIndex = -1;
			for (int i = 0; i < vNum; i++) {
				if (isEar(i, newPts, newPtsCount)) {
					earIndex = i;
					break;
				}
			}

			// if we don't find an ear then the polygon isn't closed (self-intersecting)
			if (earIndex == -1) {
				return false;
			}

			vNum--;
			// Writes the shortened list into whichever buffer is not in use, so no array is
			// allocated per clip.
			Vector2[] nPts = (newPts == pts) ? pnewPts : pts;
			int offset = 0;
			int j;
			for (j = 0; j < vNum; j++) {
				// Skips the ear while copying, shifting later vertices down: five vertices with
				// ear 2 copy 0, 1, 3, 4.
				if (offset == earIndex) offset++;
				nPts[j] = new Vector2(newPts[offset].X, newPts[offset].Y);
				offset++;
			}

			int lower = earIndex == 0 ? newPtsCount - 1 : earIndex - 1;
			int upper = earIndex == (newPtsCount - 1) ? 0 : earIndex + 1;

			// An n-gon yields n - 2 triangles, so outTriangles must hold at least that many
			// entries.
			outTriangles[tcount] = new Triangle(newPts[earIndex].X, newPts[earIndex].Y, newPts[upper].X, newPts[upper].Y, newPts[lower].X, newPts[lower].Y);
			tcount++;

			newPtsCount = vNum;
			newPts = nPts;
		}
		// The remaining three vertices form the last triangle, and the constructor fixes their
		// order.
		outTriangles[tcount] = new Triangle(newPts[1].X, newPts[1].Y, newPts[2].X, newPts[2].Y, newPts[0].X, newPts[0].Y);
		tcount++;
		outNumTriangles = tcount;
		return true;
	}
}
}
