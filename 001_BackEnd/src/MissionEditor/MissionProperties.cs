using System;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;         
using System.Data.Common;     
using System.Xml;             

namespace MissionEditor
{
	/// <summary>
	/// This class holds properties common to all missions (name, briefing, ...).
	/// </summary>
	public class MissionProperties
	{
		#region MultiplayerGameModes enum

		/// <summary>
		/// An enumeration of different game modes selectable in multiplayer.
		/// </summary>
		public enum MultiplayerGameModes
		{
			/// <summary>
			/// These values are bit flags that are combined in MultiplayerModes.
			/// </summary>
			Annihilation = 1,
			Infiltration = 2,
			Cooperative = 4
		}

		#endregion

		// ---------------------------------------- MEMBER DECLARATIONS ---------------------------------
		private string name;
		private string group;
		private string description;
		private string missionImagePath;
		private Bitmap missionImage;
		private PointF mapImageCenter;
		private float mapImageSize;
		private PointF multiplayerArenaCenter;
		private PointF multiplayerArenaSize;
		private float multiplayerArenaWarningSize;
		private Point multiplayerArenaSubdivisions;
		private string detailedBriefing;
		private string debriefing;
		private string friendlyIntel;
		private string enemyIntel;
		private int multiplayerMaxPlayers;
		private float multiplayerMaxServerBandwidth;
		private int multiplayerModes;
		private string multiplayerDescription;
		private DateTime time;
		private int initialWeather;
		private int dlcBitMask;
		private string alternativeSetup0Name;
		private string alternativeSetup0Description;
		private string alternativeSetup1Name;
		private string alternativeSetup1Description;
		private string alternativeSetup2Name;
		private string alternativeSetup2Description;

		// ---------------------------------------- PUBLIC PROPERTIES ---------------------------------
		#region Name property

		/// <summary>
		/// The name of the mission.
		/// </summary>
		public string Name
		{
			set { this.name = value; }
			get { return name; }
		}

		#endregion

		#region Group property

		/// <summary>
		/// The group in which the mission belongs.
		/// </summary>
		public string Group
		{
			set { this.group = value; }
			get { return group; }
		}

		#endregion

		#region Description property

		/// <summary>
		/// The description of the mission.
		/// </summary>
		public string Description
		{
			set { this.description = value; }
			get { return description; }
		}

		#endregion

		#region MapImagePath property

		/// <summary>
		/// The absolute path to the * Bmp image associated with this mission. <b>This property might return an empty string.</b>
		/// </summary>
		public string MissionImagePath
		{
			set { this.missionImagePath = value; }
			get { return missionImagePath; }
		}

		#endregion

		#region MapImage property

		/// <summary>
		/// The image associated with this mission. <b>This property might return null.</b>
		/// </summary>
		public System.Drawing.Bitmap MissionImage
		{
			set { this.missionImage = value; }
			get { return missionImage; }
		}

		#endregion

		#region MapImageCenter property

		/// <summary>
		/// The world coordinates of the center of the rectangle covered by the mission image.
		/// </summary>
		public PointF MapImageCenter
		{
			set { this.mapImageCenter = value; }
			get { return mapImageCenter; }
		}

		#endregion

		#region MapImageSize property

		/// <summary>
		/// The width and height covered by the mission image.
		/// </summary>
		public float MapImageSize
		{
			set { this.mapImageSize = value; }
			get { return mapImageSize; }
		}

		#endregion

		#region MultiplayerArenaCenter property

		/// <summary>
		/// The world coordinates of the center of the multiplayer arena.
		/// </summary>
		public PointF MultiplayerArenaCenter
		{
			set { this.multiplayerArenaCenter = value; }
			get { return multiplayerArenaCenter; }
		}

		#endregion

		#region MultiplayerArenaSize property

		/// <summary>
		/// The width and height of the multiplayer arena.
		/// </summary>
		public PointF MultiplayerArenaSize
		{
			set { this.multiplayerArenaSize = value; }
			get { return multiplayerArenaSize; }
		}

		#endregion

		#region MultiplayerArenaWarningSize property

		/// <summary>
		/// The width of the multiplayer arena warning zone.
		/// </summary>
		public float MultiplayerArenaWarningSize
		{
			set { this.multiplayerArenaWarningSize = value; }
			get { return multiplayerArenaWarningSize; }
		}

		#endregion

		#region MultiplayerArenaSubdivisions property

		/// <summary>
		/// The subdivision factors to split the multiplayer arena in squares for grouping players.
		/// </summary>
		public Point MultiplayerArenaSubdivisions
		{
			set { this.multiplayerArenaSubdivisions = value; }
			get { return multiplayerArenaSubdivisions; }
		}

		#endregion

		#region DetailedBriefing property

		/// <summary>
		/// The detailed briefing of this mission.
		/// </summary>
		public string DetailedBriefing
		{
			set { this.detailedBriefing = value; }
			get { return detailedBriefing; }
		}

		#endregion

		#region Debriefing property

		/// <summary>
		/// The debriefing of this mission.
		/// </summary>
		public string Debriefing
		{
			set { this.debriefing = value; }
			get { return debriefing; }
		}

		#endregion

		#region FriendlyIntel property

		/// <summary>
		/// The intel that is automatically given to the player side.
		/// </summary>
		public string FriendlyIntel
		{
			set { this.friendlyIntel = value; }
			get { return friendlyIntel; }
		}

		#endregion

		#region EnemyIntel property

		/// <summary>
		/// The intel that is automatically given to the enemy side.
		/// </summary>
		public string EnemyIntel
		{
			set { this.enemyIntel = value; }
			get { return enemyIntel; }
		}

		#endregion

		#region MultiplayerMaxPlayers property

		/// <summary>
		/// The maximum number of players in multiplayer mode.
		/// </summary>
		public int MultiplayerMaxPlayers
		{
			set { this.multiplayerMaxPlayers = value; }
			get { return multiplayerMaxPlayers; }
		}

		#endregion

		#region MultiplayerMaxServerBandwidth property

		/// <summary>
		/// The maximum allowed server output bandwidth in multiplayer mode.
		/// </summary>
		public float MultiplayerMaxServerBandwidth
		{
			set { this.multiplayerMaxServerBandwidth = value; }
			get { return multiplayerMaxServerBandwidth; }
		}

		#endregion

		#region MultiplayerModes property

		/// <summary>
		/// The multiplayer game modes available, a combination of any number of flags from <see cref="MultiplayerGameModes">MultiplayerGameModes.</see>
		/// </summary>
		public int MultiplayerModes
		{
			set { this.multiplayerModes = value; }
			get { return multiplayerModes; }
		}

		#endregion

		#region MultiplayerDescription property

		/// <summary>
		/// The mission Description In Multiplayer property.
		/// </summary>
		public string MultiplayerDescription
		{
			set { this.multiplayerDescription = value; }
			get { return multiplayerDescription; }
		}

		#endregion

		#region Time property

		/// <summary>
		/// The mission start time property.
		/// </summary>
		public DateTime Time
		{
			set { this.time = value; }
			get { return time; }
		}

		#endregion

		#region InitialWeather property

		/// <summary>
		/// The initial weather mode property.
		/// </summary>
		public int InitialWeather
		{
			set { this.initialWeather = value; }
			get { return initialWeather; }
		}

		#endregion

		#region DLCBitMask property

		/// <summary>
		/// The bit mask containing the selection of DLC expansions to use in this mission.
		/// </summary>
		public int DLCBitMask
		{
		   set { this.dlcBitMask = value; }
		   get { return dlcBitMask; }
		}

		#endregion

        public string AlternativeSetup0Name
        {
            set { this.alternativeSetup0Name = value; }
            get { return alternativeSetup0Name; }
        }
        public string AlternativeSetup0Description
        {
            set { this.alternativeSetup0Description = value; }
            get { return alternativeSetup0Description; }
        }
        public string AlternativeSetup1Name
        {
            set { this.alternativeSetup1Name = value; }
            get { return alternativeSetup1Name; }
        }
        public string AlternativeSetup1Description
        {
            set { this.alternativeSetup1Description = value; }
            get { return alternativeSetup1Description; }
        }
        public string AlternativeSetup2Name
        {
            set { this.alternativeSetup2Name = value; }
            get { return alternativeSetup2Name; }
        }
        public string AlternativeSetup2Description
        {
            set { this.alternativeSetup2Description = value; }
            get { return alternativeSetup2Description; }
        }

		// ---------------------------------------- PUBLIC METHODS ---------------------------------
		#region Constructor

		/// <summary>
		/// Constructs a new MissionProperties class. Default coordinates are used and all strings are initialized to empty strings.
		/// </summary>
		public MissionProperties()
		{
			// Deserialize and Clone both start from a fresh instance, so these defaults are what
			// missing XML attributes fall back to.
			name = "#ofp_missname_default";
			group = "Mission Editor";
			description = "#ofp_missdesc_default";
			missionImagePath = "";
			// The default image spans X 14000..18000 and Y -10000..-6000, inside the bounds that
			// Verify accepts.
			mapImageCenter = new PointF(16000.0f, -8000.0f);
			mapImageSize = 4000.0f;
			multiplayerArenaCenter = new PointF(16000.0f, -8000.0f);
			multiplayerArenaSize = new PointF(2000.0f, 2000.0f);
			multiplayerArenaWarningSize = 200.0f;
			// These defaults pass Verify: a 2000x2000 arena (at least 500), 5x5 subdivisions
			// (1..50) and 16 players (1..99).
			multiplayerArenaSubdivisions = new Point(5, 5);
			detailedBriefing = "#ofp_missbrief_default";
			debriefing = "#ofp_missdeb_default";
			friendlyIntel = "#ofp_missint_defaultf";
			enemyIntel = "#ofp_missint_defaulte";
			multiplayerMaxPlayers = 16;
			multiplayerMaxServerBandwidth = 2048.0f;
			multiplayerModes = 0;
			multiplayerDescription = "";
			time = new DateTime(2000, 1, 1, 12, 0, 0);
			initialWeather = 0;
			dlcBitMask                             = 0;
			alternativeSetup0Name = "";
			alternativeSetup0Description = "";
			alternativeSetup1Name = "";
			alternativeSetup1Description = "";
			alternativeSetup2Name = "";
			alternativeSetup2Description = "";
		}

		#endregion

		#region Serialize method

		/// <summary>
		/// Serializes the members of this instance of MissionProperties in the specified node of an XML document.
		/// </summary>
		/// <param name="node">An XmlElement node in the XML document in which to serialize the members of this instance.</param>
		public void Serialize(XmlElement node)
		{
			// Every public property is written automatically under its own name. Adding a public
			// property adds an attribute, and renaming one changes the attribute name in saved
			// files.
			PropertyInfo [] properties = this.GetType().GetProperties();

			foreach (PropertyInfo pinfo in properties)
			{
				// skip null members
				if (pinfo.GetValue(this, null)==null)
					continue;

				EntityDatabase.XmlUtils.SetAttributeValue(node, pinfo.Name, pinfo.PropertyType, pinfo.GetValue(this, null));
			}
		}

		#endregion

		#region Deserialize method

		/// <summary>
		/// Deserializes the members of this instance of MissionProperties from the specified node of an XML document.
		/// </summary>
		/// <param name="node">An XmlElement node in the XML document from which to deserialize the members of this instance.</param>
		public void Deserialize(XmlElement node)
		{
			// This fresh instance supplies the fallback value for each attribute missing from the
			// node.
			MissionProperties defaultMissionProps = new MissionProperties();
			PropertyInfo [] properties = GetType().GetProperties();

			foreach (PropertyInfo pinfo in properties)
			{
				object value = EntityDatabase.XmlUtils.GetAttributeValue(node, pinfo.Name, pinfo.PropertyType, pinfo.GetValue(defaultMissionProps, null));
				// Every public property is assigned here, so each public property needs a setter,
				// or loading throws.
				pinfo.SetValue(this, value, null);
			}

			//  remove reserved multiplayer modes
			multiplayerModes = (multiplayerModes & 15);

		}

		#endregion

		#region Clone method

		/// <summary>
		/// Creates a clone of this MissionProperties.
		/// </summary>
		/// <returns>An exact copy of this MissionProperties.</returns>
		public MissionProperties Clone()
		{
			MissionProperties clone = new MissionProperties();

			PropertyInfo [] properties = GetType().GetProperties();

			foreach (PropertyInfo pinfo in properties)
			{
				object value = pinfo.GetValue(this, null);
				// The copy is shallow: the clone and the original share the same Bitmap instance.
				pinfo.SetValue(clone, value, null);
			}

			return clone;
		}

		#endregion

		#region Verify method

		/// <summary>
		///	Verifies whether the properties make sense. (e.g. no negative multiplayer arena subdivision, ...)
		/// </summary>
		/// <returns>An exception if verification failed, null otherwise.</returns>
		public Exception Verify()
		{
			// The map must lie inside X 0..32000 and Y -16000..0. A center of (16000,-8000) with
			// size 4000 gives X 14000..18000, which is valid. Only the first failing check is
			// reported.
			if (((mapImageCenter.X - mapImageSize * 0.5) < 0.0) ||
				((mapImageCenter.X + mapImageSize * 0.5) > 32000.0) ||
				((mapImageCenter.Y - mapImageSize * 0.5) < -16000.0) ||
				((mapImageCenter.Y + mapImageSize * 0.5) > 0.0) ||
				(mapImageSize <= 0.0f))
			{
				return new Exception("Invalid map image coordinates.");
			}

			// Each arena axis must also be at least 500 wide.
			if (((multiplayerArenaCenter.X - multiplayerArenaSize.X * 0.5) < 0.0) ||
				((multiplayerArenaCenter.X + multiplayerArenaSize.X * 0.5) > 32000.0) ||
				((multiplayerArenaCenter.Y - multiplayerArenaSize.Y * 0.5) < -16000.0) ||
				((multiplayerArenaCenter.Y + multiplayerArenaSize.Y * 0.5) > 0.0) ||
				(multiplayerArenaSize.X < 500) ||
				(multiplayerArenaSize.Y < 500))
			{
				return new Exception("Invalid multiplayer arena coordinates.");
			}
			if ((multiplayerArenaWarningSize < 0.0f) || (multiplayerArenaWarningSize > 16000.0))
			{
				return new Exception("Invalid multiplayer arena warning zone size.");
			}

			if ((multiplayerMaxPlayers< 1) || (multiplayerMaxPlayers>99))
			{
				return new Exception("Multiplayer maximum number of players in multiplayer mode must be between 1 and 99.");
			}

			if (((multiplayerArenaSubdivisions.X < 1) || (multiplayerArenaSubdivisions.X > 50)) ||
				((multiplayerArenaSubdivisions.Y < 1) || (multiplayerArenaSubdivisions.Y > 50)))
			{
				return new Exception("Invalid multiplayer arena subdivisions.");
			}
			if (multiplayerDescription.Length >190 )                // multiplayerDescription cannot be more than 190 characters
			{
				return new Exception("Multiplayer description too long.");
			}
			
			return null;
		}

		#endregion

		#region Equals method

		/// <summary>
		/// Determines whether the specified System.Object is a MissionProperties and whether
		///	all the members of the MissionProperties have values that are the same as those of the current
		///	MissionProperties.
		/// </summary>
		/// <param name="value">The System.Object to compare with the current MissionProperties.</param>
		/// <returns>true if the specified System.Object is equal to the current MissionProperties; otherwise, false.</returns>
		public override bool Equals(object value)
		{
			// Every public property is compared. The Bitmap is compared with its own Equals, so
			// two separately loaded images count as different.
			if (value is MissionProperties)
			{
				MissionProperties comp = (MissionProperties) value;

				object objLeft, objRight;

				PropertyInfo [] pInfos = this.GetType().GetProperties();

				foreach (PropertyInfo pinfo in pInfos)
				{
					objLeft = pinfo.GetValue(this, null);
					objRight = pinfo.GetValue(comp, null);

					if (objLeft == null)
					{
						if (objRight != null)
							return false;
					}
					else
					{
						if (!objLeft.Equals(objRight))
							return false;
					}
				}

				return true;
			}

			return false;
		}

		#endregion
	}
}
