using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MissionEditor
{
	/// <summary>
	/// Persona manager...
	/// </summary>
	public partial class PersonaManager
	{
		private bool m_loadingSucceeded = false;

		private List<Preset> m_presets = new List<Preset>();
		private List<Surname> m_surnames = new List<Surname>();
		private List<Appearance> m_appearances = new List<Appearance>();
		private List<Voice> m_voices = new List<Voice>();
		private List<Rank> m_ranks = new List<Rank>();
		private readonly Random m_random = new Random();

		/// <summary>
		/// Initializes a new instance of the <see cref="PersonaManager"/> class.
		/// </summary>
		public PersonaManager()
		{
		}

		/// <summary>
		/// Gets the presets.
		/// </summary>
		/// <value>The presets.</value>
		public ReadOnlyCollection<Preset> Presets
		{
			get { return m_presets.AsReadOnly(); }
		}

		/// <summary>
		/// Gets the surnames.
		/// </summary>
		/// <value>The surnames.</value>
		public ReadOnlyCollection<Surname> Surnames
		{
			get { return m_surnames.AsReadOnly(); }
		}

		/// <summary>
		/// Gets the appearances.
		/// </summary>
		/// <value>The appearances.</value>
		public ReadOnlyCollection<Appearance> Appearances
		{
			get { return m_appearances.AsReadOnly(); }
		}

		/// <summary>
		/// Gets the voices.
		/// </summary>
		/// <value>The voices.</value>
		public ReadOnlyCollection<Voice> Voices
		{
			get { return m_voices.AsReadOnly(); }
		}

		/// <summary>
		/// Gets the ranks.
		/// </summary>
		/// <value>The ranks.</value>
		public ReadOnlyCollection<Rank> Ranks
		{
			get { return m_ranks.AsReadOnly(); }
		}

		/// <summary>
		/// Gets a value indicating whether the loading was successful.
		/// </summary>
		/// <value>
		/// <c>true</c> if loading was successful; otherwise, <c>false</c>.
		/// </value>
		public bool LoadingSucceeded
		{
			get { return m_loadingSucceeded; }
		}

		/// <summary>
		/// Searchs the specified name.
		/// </summary>
		/// <param name="name">Name</param>
		/// <returns>Preset</returns>
		public Preset FindPresetByName(string name)
		{
			foreach (Preset preset in m_presets)
			{
				if (preset.Name == name)
				{
					return preset;
				}
			}
			return null;
		}

		/// <summary>
		/// Searchs the specified name.
		/// </summary>
		/// <param name="name">Name</param>
		/// <returns>Surname</returns>
		public Surname FindSurnameByName(string name)
		{
			foreach (Surname surname in m_surnames)
			{
				if (surname.Name == name)
				{
					return surname;
				}
			}
			return null;
		}

		/// <summary>
		/// Searchs the specified name.
		/// </summary>
		/// <param name="name">Name</param>
		/// <returns>Appearance</returns>
		public Appearance FindAppearanceByName(string name)
		{
			foreach (Appearance appearance in m_appearances)
			{
				if (appearance.Name == name)
				{
					return appearance;
				}
			}
			return null;
		}

		/// <summary>
		/// Searchs the specified headmodel and headtexture.
		/// </summary>
		/// <param name="headModel">Headmodel</param>
		/// <param name="headTexture">Headtexture</param>
		/// <returns>Appearance</returns>
		public Appearance FindAppearanceByModelAndTexture(string headModel, string headTexture)
		{
			foreach (Appearance appearance in m_appearances)
			{
				if (appearance.HeadModel == headModel && appearance.HeadTexture == headTexture)
				{
					return appearance;
				}
			}
			return null;
		}

		/// <summary>
		/// Searchs the specified name.
		/// </summary>
		/// <param name="name">Name</param>
		/// <returns>Voice</returns>
		public Voice FindVoiceByName(string name)
		{
            foreach (Voice voice in m_voices)
            {
                if (voice.Name == name)
                {
                    return voice;
                }
            }
            return null;
		}

		/// <summary>
		/// Gets the random surname with the specified army.
		/// </summary>
		/// <param name="army">Army</param>
		/// <returns>Surname</returns>
		public Surname GetRandomSurname(int army)
		{
			// Up to 1000 draws with the shared generator, so results differ between calls. An
			// empty list makes Next(0) return 0 and the index throws; if no entry qualifies, the
			// first surname is returned even though it may be for another army or not random.
			int j = 0;
			do
			{
				Surname s = m_surnames[m_random.Next(m_surnames.Count)];
				// Army -1 marks a surname usable by every army; only entries flagged Random are
				// eligible.
				if (s.Random && (s.Army == -1 || s.Army == army))
				{
					return s;
				}
			} while (++j < 1000);
			return m_surnames[0];
		}

		/// <summary>
		/// Gets the fallback surname with the specified army.
		/// </summary>
		/// <param name="army">Army</param>
		/// <returns>Surname</returns>
		public Surname GetFallbackSurname(int army)
		{
			// Deterministic counterpart of GetRandomSurname: the first eligible entry in list
			// order wins, so the same army always gets the same surname.
			for (int i = 0; i < m_surnames.Count; ++i)
			{
				Surname s = m_surnames[i];
				if (s.Random && (s.Army == -1 || s.Army == army))
				{
					return s;
				}
			}
			return m_surnames[0];
		}

		/// <summary>
		/// Gets the appearance for surname.
		/// </summary>
		/// <param name="surname">Surname</param>
		/// <returns>Appearance</returns>
		public Appearance GetAppearanceForSurname(string surname)
		{
			// A preset whose appearance name resolves wins outright; a preset naming an unknown
			// appearance falls through to the hashed pick below.
			Preset p = FindPresetByName(surname);
			if (p != null)
			{
				Appearance a = FindAppearanceByName(p.Appearance);
				if (a != null)
				{
					return a;
				}
			}

			Surname s = FindSurnameByName(surname);

			// Seeding from the surname's hash gives the same surname the same face on repeated
			// calls within a process. String hash codes are not guaranteed stable across runtimes
			// or processes, so the choice may change between sessions.
			Random r = new Random(surname.GetHashCode());
			int j = 0;
			do
			{
				Appearance a = m_appearances[r.Next(m_appearances.Count)];
				// With no Surname entry any random appearance qualifies; otherwise army -1 or a
				// matching army, and an empty race or a matching race, are both accepted.
				if (a.Random && (s == null || ((a.Army == -1 || a.Army == s.Army) && (a.Race == "" || a.Race == s.Race))))
				{
					return a;
				}
			} while (++j < 1000);

			// Reached after 1000 misses; the first appearance is returned whether or not it
			// matches. An empty list throws on the indexing above.
			return m_appearances[0];
		}

		/// <summary>
		/// Gets the voice for surname.
		/// </summary>
		/// <param name="surname">Surname</param>
		/// <param name="army">Army</param>
		/// <returns>Voice</returns>
		public Voice GetVoiceForSurname(string surname, int army)
		{
			// Same preset-first, then hash-seeded order as GetAppearanceForSurname.
			Preset p = FindPresetByName(surname);
			if (p != null)
			{
				Voice v = FindVoiceByName(p.Voice);
				if (v != null)
				{
					return v;
				}
			}
			Surname s = FindSurnameByName(surname);
			// The surname's own army overrides the caller's army unless it is -1. Unlike
			// appearances, a voice with army -1 never matches here, so the army must be exact.
			int a = ((s != null && s.Army != -1) ? s.Army : army);
			Random r = new Random(surname.GetHashCode());
			int j = 0;
			do
			{
				Voice v = m_voices[r.Next(m_voices.Count)];
				if (v.Random && v.Army == a)
				{
					return v;
				}
			} while (++j < 1000);
			return m_voices[0];
		}

		/// <summary>
		/// Gets the rank for surname.
		/// </summary>
		/// <param name="surname">Surname</param>
		/// <returns>Rank</returns>
		public Rank GetRankForSurname(string surname)
		{
			Preset p = FindPresetByName(surname);
			if (p != null)
			{
				// Preset.Rank is used as a list index, not compared with Rank.Id; a value outside
				// 0..Count-1 throws.
				return m_ranks[p.Rank];
			}
			else
			{
				// Only preset soldiers get a rank; callers must handle null.
				return null;
			}
		}

		/// <summary>
		/// The preset type;
		/// </summary>
		public class Preset
		{
			private string m_name;
			private string m_surname;
			private string m_appearance;
			private string m_voice;
			private int m_rank;

			/// <summary>
			/// Gets or sets the name.
			/// </summary>
			/// <value>The name.</value>
			public string Name
			{
				get { return m_name; }
				set { m_name = value; }
			}

			/// <summary>
			/// Gets or sets the surname.
			/// </summary>
			/// <value>The surname.</value>
			public string Surname
			{
				get { return m_surname; }
				set { m_surname = value; }
			}

			/// <summary>
			/// Gets or sets the appearance.
			/// </summary>
			/// <value>The appearance.</value>
			public string Appearance
			{
				get { return m_appearance; }
				set { m_appearance = value; }
			}

			/// <summary>
			/// Gets or sets the voice.
			/// </summary>
			/// <value>The voice.</value>
			public string Voice
			{
				get { return m_voice; }
				set { m_voice = value; }
			}

			/// <summary>
			/// Gets or sets the rank.
			/// </summary>
			/// <value>The rank.</value>
			public int Rank
			{
				get { return m_rank; }
				set { m_rank = value; }
			}
		}

		/// <summary>
		/// The surname type.
		/// </summary>
		public class Surname : IComparable<Surname>
		{
			private string m_name;
			private int m_army;
			private string m_race;
			private bool m_random;

			/// <summary>
			/// Gets or sets the name.
			/// </summary>
			/// <value>The name.</value>
			public string Name
			{
				get { return m_name; }
				set { m_name = value; }
			}

			/// <summary>
			/// Gets or sets the army.
			/// </summary>
			/// <value>The army.</value>
			public int Army
			{
				get { return m_army; }
				set { m_army = value; }
			}

			/// <summary>
			/// Gets or sets the race.
			/// </summary>
			/// <value>The race.</value>
			public string Race
			{
				get { return m_race; }
				set { m_race = value; }
			}

			/// <summary>
			/// Gets or sets a value indicating whether this <see cref="Surname"/> is random.
			/// </summary>
			/// <value><c>true</c> if random; otherwise, <c>false</c>.</value>
			public bool Random
			{
				get { return m_random; }
				set { m_random = value; }
			}

			/// <summary>
			/// Compares to.
			/// </summary>
			/// <param name="other">Other surname</param>
			/// <returns>Comparison result</returns>
			public virtual int CompareTo(Surname other)
			{
				// Ordinal rules follow String.Compare's culture-sensitive comparison; a null other
				// throws.
				return String.Compare(Name, other.Name);
			}
		}

		/// <summary>
		/// The appearance type.
		/// </summary>
		public class Appearance
		{
			private string m_name;
			private string m_headModel;
			private string m_headTexture;
			private int m_army;
			private string m_race;
			private bool m_random;

			/// <summary>
			/// Gets or sets the name.
			/// </summary>
			/// <value>The name.</value>
			public string Name
			{
				get { return m_name; }
				set { m_name = value; }
			}

			/// <summary>
			/// Gets or sets the head model.
			/// </summary>
			/// <value>The head model.</value>
			public string HeadModel
			{
				get { return m_headModel; }
				set { m_headModel = value; }
			}

			/// <summary>
			/// Gets or sets the head texture.
			/// </summary>
			/// <value>The head texture.</value>
			public string HeadTexture
			{
				get { return m_headTexture; }
				set { m_headTexture = value; }
			}

			/// <summary>
			/// Gets or sets the army.
			/// </summary>
			/// <value>The army.</value>
			public int Army
			{
				get { return m_army; }
				set { m_army = value; }
			}

			/// <summary>
			/// Gets or sets the race.
			/// </summary>
			/// <value>The race.</value>
			public string Race
			{
				get { return m_race; }
				set { m_race = value; }
			}

			/// <summary>
			/// Gets or sets a value indicating whether this <see cref="Appearance"/> is random.
			/// </summary>
			/// <value><c>true</c> if random; otherwise, <c>false</c>.</value>
			public bool Random
			{
				get { return m_random; }
				set { m_random = value; }
			}
		}

		/// <summary>
		/// The voice type.
		/// </summary>
		public class Voice
		{
			private string m_name;
			private int m_army;
			private bool m_random;

			/// <summary>
			/// Gets or sets the name.
			/// </summary>
			/// <value>The name.</value>
			public string Name
			{
				get { return m_name; }
				set { m_name = value; }
			}

			/// <summary>
			/// Gets or sets the army.
			/// </summary>
			/// <value>The army.</value>
			public int Army
			{
				get { return m_army; }
				set { m_army = value; }
			}

			/// <summary>
			/// Gets or sets a value indicating whether this <see cref="Voice"/> is random.
			/// </summary>
			/// <value><c>true</c> if random; otherwise, <c>false</c>.</value>
			public bool Random
			{
				get { return m_random; }
				set { m_random = value; }
			}
		}

		/// <summary>
		/// The rank type.
		/// </summary>
		public class Rank
		{
			private string m_name;
			private string m_abbreviation;
			private int m_id;

			/// <summary>
			/// Gets or sets the name.
			/// </summary>
			/// <value>The name.</value>
			public string Name
			{
				get { return m_name; }
				set { m_name = value; }
			}

			/// <summary>
			/// Gets or sets the abbreviation.
			/// </summary>
			/// <value>The abbreviation.</value>
			public string Abbreviation
			{
				get { return m_abbreviation; }
				set { m_abbreviation = value; }
			}

			/// <summary>
			/// Gets or sets the id.
			/// </summary>
			/// <value>The id.</value>
			public int Id
			{
				get { return m_id; }
				set { m_id = value; }
			}
		}
	}
}
