using System;
using System.Collections.Generic;
using System.Drawing;

namespace MissionEditor
{
	/// <summary>
	/// Plane geometry on map points.
	/// </summary>
	public static class MathUtils
	{
		public static PointF Add(PointF a, PointF b)
		{
			return new PointF(a.X + b.X, a.Y + b.Y);
		}

		public static PointF Subtract(PointF a, PointF b)
		{
			return new PointF(a.X - b.X, a.Y - b.Y);
		}

		/// <summary>
		/// Rotates p about origin by angle radians, counter-clockwise for a positive angle.
		/// </summary>
		public static PointF Rotate(PointF p, PointF origin, float angle)
		{
			double cos = Math.Cos(angle), sin = Math.Sin(angle);
			double x = p.X - origin.X, y = p.Y - origin.Y;
			return new PointF((float)(origin.X + x * cos - y * sin), (float)(origin.Y + x * sin + y * cos));
		}

		/// <summary>
		/// The smallest rectangle holding every point; empty for no points.
		/// </summary>
		public static RectangleF BoundingRect(PointF[] points)
		{
			if (points.Length == 0)
				return RectangleF.Empty;
			float minX = points[0].X, minY = points[0].Y, maxX = minX, maxY = minY;
			foreach (PointF p in points)
			{
				minX = Math.Min(minX, p.X);
				minY = Math.Min(minY, p.Y);
				maxX = Math.Max(maxX, p.X);
				maxY = Math.Max(maxY, p.Y);
			}
			return RectangleF.FromLTRB(minX, minY, maxX, maxY);
		}

		/// <summary>
		/// Indices of the points on the convex hull, counter-clockwise, without points that lie
		/// on an edge (monotone chain).
		/// </summary>
		public static List<int> ConvexHull(List<PointF> points)
		{
			List<int> order = new List<int>();
			for (int i = 0; i < points.Count; ++i)
				order.Add(i);
			order.Sort((a, b) => points[a].X != points[b].X ? points[a].X.CompareTo(points[b].X) : points[a].Y.CompareTo(points[b].Y));
			if (order.Count < 3)
				return order;

			int[] hull = new int[2 * order.Count];
			int k = 0;
			for (int i = 0; i < order.Count; ++i)
			{
				while (k >= 2 && Cross(points[hull[k - 2]], points[hull[k - 1]], points[order[i]]) <= 0)
					k--;
				hull[k++] = order[i];
			}
			for (int i = order.Count - 2, lower = k + 1; i >= 0; --i)
			{
				while (k >= lower && Cross(points[hull[k - 2]], points[hull[k - 1]], points[order[i]]) <= 0)
					k--;
				hull[k++] = order[i];
			}
			return new List<int>(hull).GetRange(0, k - 1);
		}

		static double Cross(PointF o, PointF a, PointF b)
		{
			return (double)(a.X - o.X) * (b.Y - o.Y) - (double)(a.Y - o.Y) * (b.X - o.X);
		}
	}
}
