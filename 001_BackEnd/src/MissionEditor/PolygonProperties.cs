/*
 * Keeps a polygon marker's outline as 2D points, with top and bottom heights and an altitude mode.
 * A new polygon is a 200-by-200 square centred on the origin, spanning heights -1000 to 2000.
 * Saving writes the heights and a Points child. Loading also accepts a Rectangle child and turns
 * its box into four corners and a height range. A cached convex hull, used by ConvexHull and
 * IsAxisAlignedRectangle, is cleared by the Points setter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using SlimDX;
using EntityDatabase;

namespace MissionEditor
{
	public class PolygonProperties : BaseProperties
	{
		private List<PointF> m_points;
		private float m_top;
		private float m_bottom;
		private AltitudeMode m_altitudeMode;
		/// <summary>
		/// Indices into m_points of the hull vertices, computed on first use and kept until Points
		/// is assigned.
		/// </summary>
		private List<int> m_convexHull;

		public PolygonProperties(Marker marker, string name)
			: base(marker, name)
		{
			m_points = new List<PointF>();
			m_points.Add(new PointF(-100, -100));
			m_points.Add(new PointF(100, -100));
			m_points.Add(new PointF(100, 100));
			m_points.Add(new PointF(-100, 100));
			m_bottom = -1000f;
			m_top = 2000f;
		}

		public override void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
		{
			XmlUtils.SetAttributeValue(node, "Top", m_top);
			XmlUtils.SetAttributeValue(node, "Bottom", m_bottom);
			XmlUtils.SetAttributeValue(node, "AltitudeMode", m_altitudeMode);
				
			XmlElement pointsNode = node.OwnerDocument.CreateElement("Points");
			node.AppendChild(pointsNode);

			foreach (PointF p in m_points)
			{
				XmlElement pointNode = node.OwnerDocument.CreateElement("Point");
				pointsNode.AppendChild(pointNode);

				XmlUtils.SetAttributeValue(pointNode, "X", p.X);
				XmlUtils.SetAttributeValue(pointNode, "Y", p.Y);
			}
		}

		public override void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
		{
			m_points.Clear();

			// When present, a Rectangle child replaces the point list. Its Matrix places a box of
			// the given Size; without a Matrix, a translation built from Position is used instead.
			XmlElement rectangleNode = node["Rectangle"];
			if (rectangleNode != null)
			{
				Matrix matrix;

				if (rectangleNode.HasAttribute("Matrix"))
				{
					matrix = XmlUtils.GetAttributeValue<Matrix>(rectangleNode, "Matrix");
				}
				else
				{
					Vector3 position = XmlUtils.GetAttributeValue<Vector3>(rectangleNode, "Position");
					matrix = Matrix.Translation(position);
				}

				Vector3 size = XmlUtils.GetAttributeValue<Vector3>(rectangleNode, "Size");
				m_altitudeMode = XmlUtils.GetAttributeValue<AltitudeMode>(rectangleNode, "AltitudeMode", AltitudeMode.SeaLevel);

				// The corners of the box's horizontal face at local height 0. A Size of 200 by 200
				// gives (-100,-100), (100,-100), (100,100) and (-100,100) in X and Z.
				Vector3[] arr = new Vector3[4];
				arr[0] = new Vector3(size.X * -0.5f, 0f, size.Z * -0.5f);
				arr[1] = new Vector3(size.X * 0.5f, 0f, size.Z * -0.5f);
				arr[2] = new Vector3(size.X * 0.5f, 0f, size.Z * 0.5f);
				arr[3] = new Vector3(size.X * -0.5f, 0f, size.Z * 0.5f);

				Vector3[] transformed = new Vector3[arr.Length]; Vector3.TransformCoordinate(arr, ref matrix, transformed);
				
				for (int i = 0; i < transformed.Length; ++i)
				{
					Vector3 v = transformed[i];
					// World Z becomes the polygon's Y, so the points lie in the X-Z ground plane.
					PointF p = new PointF(v.X, v.Z);
					m_points.Add(p);
				}

				// M42 is the matrix's Y translation. A translation height of 50 with Size.Y of 20
				// gives a bottom of 40 and a top of 60.
				m_top = (float)(matrix.M42 + (size.Y * 0.5));
				m_bottom = (float)(matrix.M42 - (size.Y * 0.5));
			}
			else
			{
				m_top = XmlUtils.GetAttributeValue<float>(node, "Top");
				m_bottom = XmlUtils.GetAttributeValue<float>(node, "Bottom");
				m_altitudeMode = XmlUtils.GetAttributeValue<AltitudeMode>(node, "AltitudeMode", AltitudeMode.SeaLevel);

				XmlElement pointsNode = XmlUtils.FindChildElement(node, "Points");
				foreach (XmlElement pointNode in pointsNode.ChildNodes)
				{
					PointF p = new PointF();
					p.X = XmlUtils.GetAttributeValue<float>(pointNode, "X");
					p.Y = XmlUtils.GetAttributeValue<float>(pointNode, "Y");
					m_points.Add(p);
				}
			}
		}

		public List<PointF> Points
		{
			get
			{
				// Returns a copy, so editing the returned list leaves the polygon unchanged;
				// assign a list through the setter instead.
				return new List<PointF>(m_points);
			}
			set
			{
				var newPoints = new List<PointF>(value);

				// Accepts 3 to 16 points. Any other count throws before the hull cache or the
				// stored points change.
				if (newPoints.Count < 3 || newPoints.Count > 16)
				{
					throw new System.Exception("Invalid number of polygon points.");
				}

				m_convexHull = null;
				
				SetProperty("Points", ref m_points, newPoints);
			}
		}

		public float Top
		{
			get
			{
				return m_top;
			}
			set
			{
				SetProperty("Top", ref m_top, value);
			}
		}

		public float Bottom
		{
			get
			{
				return m_bottom;
			}
			set
			{
				SetProperty("Bottom", ref m_bottom, value);
			}
		}

		public AltitudeMode AltitudeMode
		{
			get
			{
				return m_altitudeMode;
			}
			set
			{
				if (value != m_altitudeMode)
				{
					SetProperty("AltitudeMode", ref m_altitudeMode, value);
				}
			}
		}
		
		public PointF Center
		{
			get
			{
				// This is the centre of the bounding rectangle, not the average of the points.
				return new PointF((float)(BoundingRect.Left + (BoundingRect.Width * 0.5)), (float)(BoundingRect.Top + (BoundingRect.Height * 0.5)));
			}
			set 
			{
				// Shifts every point by the offset from the current centre to the new one. A
				// centre of (0,0) set to (10,5) adds (10,5) to each point, and the change is
				// reported under "Points".
				PointF translation = MathUtils.Subtract(value, Center);
				var ps = new List<PointF>(m_points);

				for (int i = 0; i < ps.Count; ++i)
				{
					PointF p = MathUtils.Add(ps[i], translation);
					ps[i] = p;
				}

				SetProperty("Points", ref m_points, ps);
			}
		}

		public List<int> ConvexHull
		{
			get
			{
				if (m_convexHull == null)
				{
					m_convexHull = MathUtils.ConvexHull(m_points);
				}

				return new List<int>(m_convexHull);
			}
		}

		public RectangleF BoundingRect
		{
			get
			{
				return MathUtils.BoundingRect(m_points.ToArray());
			}
		}

		public bool IsAxisAlignedRectangle
		{
			get
			{				
				if (m_convexHull == null)
				{
					m_convexHull = MathUtils.ConvexHull(m_points);
				}
				
				// True only when the hull has exactly four points and each one matches a distinct
				// bounding-rectangle corner. Removing each matched corner from the set means a
				// hull point that repeats a corner, or misses all of them, returns false.
				List<int> convexHull = new List<int>(m_convexHull);
				if (convexHull.Count == 4)
				{
					RectangleF bounds = MathUtils.BoundingRect(m_points.ToArray());

					List<PointF> setOfPoints = new List<PointF>();
					setOfPoints.Add(new PointF(bounds.X, bounds.Y));
					setOfPoints.Add(new PointF((bounds.X + bounds.Width), bounds.Y));
					setOfPoints.Add(new PointF((bounds.X + bounds.Width), (bounds.Y + bounds.Height)));
					setOfPoints.Add(new PointF(bounds.X, (bounds.Y + bounds.Height)));

					for (int i = 0; i < convexHull.Count; ++i)
					{
						PointF p = m_points[convexHull[i]];
						if (setOfPoints.Remove(p) == false)
						{
							return false;
						}
					}

					return true;
				}

				return false;
			}
		}
	}
}
