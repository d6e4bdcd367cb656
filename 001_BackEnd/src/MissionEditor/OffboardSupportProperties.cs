/*
 * OffboardSupport holds six integer counts of support kinds, and OffboardSupportProperties
 * attaches one instance of it, plus an enabled flag, to a marker. Serialize, Deserialize, Clone
 * and Equals all walk the public properties by reflection, so they cover every public property
 * without naming it. Verify checks only the six fields by name. The Support setter throws the
 * exception that Verify returns before it stores a changed value through SetProperty.
 */
using EntityDatabase;
using System;
using System.Collections.Generic;
using System.Xml;

namespace MissionEditor
{
	public class OffboardSupport
	{
		public OffboardSupport()
		{
		}

		#region Properties

		public int MediumMortar
		{
			get
			{
				return mediumMortar;
			}
			set
			{
				mediumMortar = value;
			}
		}

		public int HeavyMortar
		{
			get
			{
				return heavyMortar;
			}
			set
			{
				heavyMortar = value;
			}
		}

		public int Howitzer
		{
			get
			{
				return howitzer;
			}
			set
			{
				howitzer = value;
			}
		}

		public int SmallAirToGround
		{
			get
			{
				return smallAirToGround;
			}
			set
			{
				smallAirToGround = value;
			}
		}

		public int LargeAirToGround
		{
			get
			{
				return largeAirToGround;
			}
			set
			{
				largeAirToGround = value;
			}
		}

		public int JDAM
		{
			get
			{
				return jdam;
			}
			set
			{
				jdam = value;
			}
		}

		#endregion

		#region Public member functions

		public void Serialize(XmlElement node)
		{
			// Each public property becomes an attribute named after it, for example MediumMortar
			// or JDAM, written with its property type.
			System.Reflection.PropertyInfo[] infos = GetType().GetProperties();

			for (int i = 0; i < infos.Length; ++i)
			{
				System.Reflection.PropertyInfo info = infos[i];
				object value = info.GetValue(this, null);
				EntityDatabase.XmlUtils.SetAttributeValue(node, info.Name, info.PropertyType, value);
			}
		}

		public void Deserialize(XmlElement node)
		{
			// A freshly built instance supplies the fallback for each missing attribute, so absent
			// counts load as zero.
			OffboardSupport defaults = new OffboardSupport();

			System.Reflection.PropertyInfo[] infos = GetType().GetProperties();

			for (int i = 0; i < infos.Length; ++i)
			{
				System.Reflection.PropertyInfo info = infos[i];
				object @default = info.GetValue(defaults, null);
				object value = XmlUtils.GetAttributeValue(node, info.Name, info.PropertyType, @default);
				info.SetValue(this, value, null);
			}
		}

		/// <summary>
		/// Copies each public property value onto a new instance. All shown properties are ints, so
		/// the clone and this instance can then be changed independently.
		/// </summary>
		public OffboardSupport Clone()
		{
			OffboardSupport result = new OffboardSupport();

			System.Reflection.PropertyInfo[] infos = GetType().GetProperties();

			for (int i = 0; i < infos.Length; ++i)
			{
				System.Reflection.PropertyInfo info = infos[i];
				object value = info.GetValue(this, null);
				info.SetValue(result, value, null);
			}

			return result;
		}

		/// <summary>
		/// Returns the first out-of-range count as an exception instead of throwing it, or null
		/// when all six lie in 0..99. For example, a howitzer count of 100 gives "Invalid howitzer
		/// value." once both mortar counts pass.
		/// </summary>
		public Exception Verify()
		{
			int min;
			int max;

			min = 0;
			max = 99;

			if (mediumMortar < min || mediumMortar > max)
			{
				return new Exception("Invalid medium mortar value.");
			}

			if (heavyMortar < min || heavyMortar > max)
			{
				return new Exception("Invalid heavy mortar value.");
			}

			if (howitzer < min || howitzer > max)
			{
				return new Exception("Invalid howitzer value.");
			}

			if (smallAirToGround < min || smallAirToGround > max)
			{
				return new Exception("Invalid small air to ground value.");
			}
			
			if (largeAirToGround < min || largeAirToGround > max)
			{
				return new Exception("Invalid large air to ground value.");
			}

			if (jdam < min || jdam > max)
			{
				return new Exception("Invalid JDAM value.");
			}

			return null;
		}

		#endregion

		#region Overridden member functions

		/// <summary>
		/// Compares property by property with Equals, stopping at the first difference. Any
		/// argument that is not an OffboardSupport, null included, gives false.
		/// </summary>
		public override bool Equals(object value)
		{
			if (value is OffboardSupport)
			{
				System.Reflection.PropertyInfo[] infos = GetType().GetProperties();

				for (int i = 0; i < infos.Length; ++i)
				{
					System.Reflection.PropertyInfo info = infos[i];
					object v0 = info.GetValue(this, null);
					object v1 = info.GetValue(value, null);

					if (v0.Equals(v1) == false)
					{
						return false;
					}
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion

		#region Member variables

		int mediumMortar;
		int heavyMortar;
		int howitzer;
		int smallAirToGround;
		int largeAirToGround;
		int jdam;

		#endregion
	}

	public class OffboardSupportProperties : BaseProperties
	{
		public OffboardSupportProperties(Marker marker, string name)
			: base(marker, name)
		{
			m_support = new OffboardSupport();
		}

		#region Overridden member functions

		public override void Serialize(System.Xml.XmlElement node, System.Collections.Generic.Dictionary<Marker, int> markerIdsMap)
		{
			EntityDatabase.XmlUtils.SetAttributeValue<bool>(node, "Enabled", m_enabled);
			m_support.Serialize(node);
		}

		public override void Deserialize(System.Xml.XmlElement node, System.Collections.Generic.Dictionary<int, Marker> markerIdsMap)
		{
			// A missing Enabled attribute loads as false.
			m_enabled = EntityDatabase.XmlUtils.GetAttributeValue<bool>(node, "Enabled", false);
			m_support.Deserialize(node);
		}

		#endregion

		#region Properties

		public bool Enabled
		{
			get
			{
				return m_enabled;
			}
			set
			{
				if (value != m_enabled)
				{
					SetProperty("Enabled", ref m_enabled, value);
				}
			}
		}

		public OffboardSupport Support
		{
			get
			{
				return m_support;
			}
			set
			{
				// Equality is by value, so assigning a different instance with the same counts is
				// ignored. A changed value is verified first, so nothing is stored when any count
				// is outside 0..99.
				if (m_support.Equals(value) == false)
				{
					Exception validationResult = value.Verify();
					if (validationResult != null)
						throw validationResult;
					SetProperty("Support", ref m_support, value);
				}
			}
		}

		#endregion

		#region Member variables

		private bool m_enabled;
		private OffboardSupport m_support;

		#endregion
	}
}
