/*
 * Stores a marker's placement as one matrix plus an altitude mode. Position, Altitude and Heading
 * are views onto that matrix. Position is the translation X and Z (M41, M43), Altitude is M42, and
 * Heading comes from the third row's X and Z. Each setter that changes the matrix stores it under
 * the property name "Matrix", so listeners see that one name whichever view changed. Deserialize
 * reads three layouts: a "GameMatrix" attribute, a legacy "Matrix" attribute that it converts, or
 * separate Position and Heading attributes. Serialize writes only the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTypes;
using SlimDX;
using System.Xml;

namespace MissionEditor
{
	// Represents the position and orientation of an in-game entity.
	public class TransformProperties : BaseProperties
	{
		AltitudeMode m_altitudeMode;
		Matrix m_matrix;

		public TransformProperties(Marker marker, string name)
			: base(marker, name)
		{
			// EntityProperties must already be attached to the marker, because the template it
			// holds chooses the default altitude mode.
			EntityDatabase.EntityTemplate et = marker.GetProperties<EntityProperties>().EntityTemplate;
			// Template metadata flag true gives GroundLevel, false gives SeaLevel.
			m_altitudeMode = marker.MarkerManager.Mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(et).missionEditor.altFromGround ? AltitudeMode.GroundLevel : AltitudeMode.SeaLevel;
			// Zero translation with about a half-turn about Y. By the Heading getter's formula
			// this reads as heading 0.
			m_matrix = Matrix.RotationY(3.1415926535897f);
		}

		public override void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
		{
			// Only GameMatrix and AltitudeMode are written, so a saved marker reloads through the
			// first Deserialize branch.
			EntityDatabase.XmlUtils.SetAttributeValue<Matrix>(node, "GameMatrix", m_matrix);
			node.SetAttribute("AltitudeMode", m_altitudeMode.ToString());
		}

		public override void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
		{
			if (node.HasAttribute("GameMatrix"))
			{
				Matrix gameMatrix = EntityDatabase.XmlUtils.GetAttributeValue<Matrix>(node, "GameMatrix");
				m_matrix = gameMatrix;
				m_altitudeMode = EntityDatabase.XmlUtils.GetAttributeValue<AltitudeMode>(node, "AltitudeMode", AltitudeMode.SeaLevel);
			}
			else if (node.HasAttribute("Matrix"))
			{
				// Legacy matrices are rebuilt by ConvertOldMatrixToGameMatrix before use; their
				// translation is kept unchanged.
				Matrix oldMatrix = EntityDatabase.XmlUtils.GetAttributeValue<Matrix>(node, "Matrix");
				Matrix gameMatrix = ConvertOldMatrixToGameMatrix(oldMatrix);
				m_matrix = gameMatrix;
				m_altitudeMode = EntityDatabase.XmlUtils.GetAttributeValue<AltitudeMode>(node, "AltitudeMode", AltitudeMode.SeaLevel);
			}
			else
			{
				// The oldest layout goes through the public setters, so the position is clamped to
				// the map and change events fire. Heading comes last; its setter keeps the
				// translation already set.
				Float3 position = EntityDatabase.XmlUtils.GetAttributeValue<Float3>(node, "Position");
				Position = new System.Drawing.PointF(position.X, position.Z);
				Altitude = position.Y;
				m_altitudeMode = EntityDatabase.XmlUtils.GetAttributeValue<AltitudeMode>(node, "AltitudeMode", AltitudeMode.SeaLevel);
				Heading = EntityDatabase.XmlUtils.GetAttributeValue<float>(node, "Heading");
			}
		}

		public System.Drawing.PointF Position
		{
			// PointF.Y carries the world Z coordinate (M43), not the altitude.
			get { return new System.Drawing.PointF(m_matrix.M41, m_matrix.M43); }
			set
			{
				System.Drawing.RectangleF worldRect = GetMarker().MarkerManager.Mission.DatabaseManager.MapManager.MapWorldRect;
				float minX, minY, maxX, maxY;
				// Min and Max make the clamp work whichever way the map rectangle is oriented, for
				// example when Top is greater than Bottom.
				minX = Math.Min(worldRect.Left, worldRect.Right);
				minY = Math.Min(worldRect.Top, worldRect.Bottom);
				maxX = Math.Max(worldRect.Left, worldRect.Right);
				maxY = Math.Max(worldRect.Top, worldRect.Bottom);

				// With the world X range from -100 to 100, an X of 150 is stored as 100.
				value.X = Math.Min(Math.Max(value.X, minX), maxX);
				value.Y = Math.Min(Math.Max(value.Y, minY), maxY);

				// Compared after clamping, so a point outside the map that clamps to the current
				// position raises no events.
				if (value.X != m_matrix.M41 || value.Y != m_matrix.M43)
				{
					Matrix newValue = m_matrix;
					newValue.M41 = value.X;
					newValue.M43 = value.Y;
					SetProperty("Matrix", ref m_matrix, newValue);
				}
			}
		}		
		public float Altitude
		{ 
			get { return m_matrix.M42; }
			set // Note that setting Altitude does not follow the actual in-game altitude of the marker, which can be different than the value given if AltitudeMode==AboveGround.
			{
				if (value != m_matrix.M42)
				{
					Matrix newValue = m_matrix;
					newValue.M42 = value;
					SetProperty("Matrix", ref m_matrix, newValue);
				}
			}
		}
		public AltitudeMode AltitudeMode
		{
			get { return m_altitudeMode; }
			set
			{
				if (value != m_altitudeMode)
				{
					SetProperty("AltitudeMode", ref m_altitudeMode, value);
				}
			}
		}
		public float Heading
		{
			get
			{
				float heading; // In radians, then degrees.

				// The Z-axis row projected onto the ground plane gives the facing. Identity gives
				// (0,1): atan2 is 0, then -(0+π) is -180 degrees, and wrapping turns it into 180.
				Vector2 heading2D = new Vector2(m_matrix.M31, m_matrix.M33);
				Vector2 heading2DNormalized = heading2D;
				heading2DNormalized.Normalize();
				heading = -(float)(Math.Atan2(heading2DNormalized.X, heading2DNormalized.Y) + Math.PI);
				// Rounding to whole degrees means sub-degree rotations can't be seen, and the
				// setter compares whole-degree values.
				heading = (float)Math.Round((float)(heading * 180 / Math.PI));
				// IEEERemainder gives a value in [-180, 180]; adding 360 to negatives leaves a
				// range of [0, 360).
				heading = (float)Math.IEEERemainder(heading, 360);
				if (heading < 0)
				{
					heading += 360;
				}

				return heading;
			}
			set
			{
				// Normalised the same way as the getter, so 370.4 becomes 10 and -90 becomes 270,
				// and the comparison with the old heading is like for like.
				value = (float)Math.Round(value);
				value = (float)Math.IEEERemainder(value, 360);
				if (value < 0)
				{
					value += 360;
				}

				float oldHeading = Heading;
				if (value != oldHeading)
				{
					Matrix newMatrix;
					// Turns the current matrix by the difference between old and new heading about
					// Y. From 180 to 90, for example, it post-multiplies a 90-degree rotation.
					Matrix deltaMatrix = Matrix.RotationY((float)(((double)oldHeading - value) / 180 * Math.PI));
					newMatrix = m_matrix * deltaMatrix;
					// Multiplying by the rotation also turns the translation row, so the original
					// position and altitude are copied back.
					newMatrix.M41 = m_matrix.M41;
					newMatrix.M42 = m_matrix.M42;
					newMatrix.M43 = m_matrix.M43;
					SetProperty("Matrix", ref m_matrix, newMatrix);
				}
			}
		}
		public Matrix Matrix
		{
			get { return m_matrix; }
			set 
			{
				// The same clamp as Position: only X and Z are limited, while altitude and
				// rotation are taken as given.
				System.Drawing.RectangleF worldRect = GetMarker().MarkerManager.Mission.DatabaseManager.MapManager.MapWorldRect;
				float minX, minY, maxX, maxY;
				minX = Math.Min(worldRect.Left, worldRect.Right);
				minY = Math.Min(worldRect.Top, worldRect.Bottom);
				maxX = Math.Max(worldRect.Left, worldRect.Right);
				maxY = Math.Max(worldRect.Top, worldRect.Bottom);
				
				value.M41 = Math.Min(Math.Max(value.M41, minX), maxX);
				value.M43 = Math.Min(Math.Max(value.M43, minY), maxY);

				// The field and events are touched only when some element differs after clamping.
				if (m_matrix != value)
				{
					SetProperty("Matrix", ref m_matrix, value);
				}
			}
		}

		private Matrix ConvertOldMatrixToGameMatrix(Matrix oldMatrix)
		{
			// Pre-rotates the legacy matrix by π about Y, then negates the quaternion's Z and W
			// and renormalises. The rebuilt matrix is pure rotation, so any scale in the old
			// matrix is dropped; only its translation is copied across.
			Quaternion q = Quaternion.RotationMatrix(Matrix.RotationY((float)Math.PI) * oldMatrix);
			q.Z = -q.Z;
			q.W = -q.W;
			q.Normalize();
			Matrix newMatrix = Matrix.RotationQuaternion(q);
			newMatrix.M41 = oldMatrix.M41;
			newMatrix.M42 = oldMatrix.M42;
			newMatrix.M43 = oldMatrix.M43;
			return newMatrix;
		}
	};
}
