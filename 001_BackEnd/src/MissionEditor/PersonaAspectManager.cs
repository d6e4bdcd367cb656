/*
 * Keeps persona surnames distinct across the mission's markers and derives head model, head
 * texture, voice and rank from the surname. Adding a persona marker picks a free surname for it
 * when needed. Changing a Surname renames any other persona that already holds it, then updates
 * the changed persona's looks, voice and rank. Both paths return CommandChangeMarkerProperty
 * commands rather than changing properties directly, and both draw candidates from the database's
 * surname list filtered by army.
 */
using System;
using System.Collections.Generic;
using CommandsSystem;
using DataTypes;
using BaseType = System.UInt32;
using UniqueNameGeneration;
using static MissionEditor.PersonaManager;
using System.Collections.ObjectModel;

namespace MissionEditor
{
	public class PersonaAspectManager : MarkerAspectManager
	{
		public PersonaAspectManager(MarkerManager markerManager)
			: base(markerManager)
		{
		}

		/// <summary>
		/// Returns an empty list for markers without PersonaProperties.
		/// </summary>
		public override IEnumerable<Command> GenerateCommandsOnAddMarker(Marker marker)
		{
			List<Command> commands = new List<Command>();
			PersonaProperties personaProperties = marker.GetProperties<PersonaProperties>();
			if (personaProperties != null)
			{
				UnitsAspectManager.Army army = MarkerManager.UnitsAspectManager.DetermineArmy(personaProperties.GetMarker());
				// Used as a set of surnames held by other personas; the new marker is excluded so
				// it can keep its own name.
				Dictionary<string, bool> surnames = new Dictionary<string, bool>();
				foreach (Marker persona in MarkerManager.Markers)
				{
					PersonaProperties currentPersonaProperties = persona.GetProperties<PersonaProperties>();
					if (currentPersonaProperties != null && currentPersonaProperties != personaProperties)
						surnames[currentPersonaProperties.Surname] = true;
				}
				string surname = null;
				// A new surname is chosen only when the current one is empty or already taken;
				// otherwise the current name is kept and no commands are produced.
				if (personaProperties.Surname.Length == 0 || surnames.ContainsKey(personaProperties.Surname))
				{
					Random randomNumberGenerator = new Random();
					ReadOnlyCollection<Surname> surnameCollection = Mission.DatabaseManager.PersonaManager.Surnames;
					const int maximumAttempts = 100;
					// Makes 100 random tries, then walks the whole list in order; with 20
					// surnames, i runs 0..119, i = 100 gives index 0 and i = 119 gives index 19.
					int surnameCount = surnameCollection.Count + maximumAttempts;
					for (int i = 0; i < surnameCount; ++i)
					{
						//If we can't randomly hit a free surname we just walk the list.
						int randomIndex = 
						(
							i >= surnameCount - surnameCollection.Count ? 
							surnameCollection.Count + i - surnameCount : 
							randomNumberGenerator.Next(surnameCollection.Count)
						);
						Surname currentSurname = surnameCollection[randomIndex];
						// A candidate must be flagged Random, belong to the persona's army (any
						// army when Neutral) and not be taken.
						if (currentSurname.Random &&
							(army == UnitsAspectManager.Army.Neutral || currentSurname.Army == (int)army) &&
							!surnames.ContainsKey(currentSurname.Name))
						{
							surname = currentSurname.Name;
							break;
						}
					}
				}
				else
					surname = personaProperties.Surname;
				if (surname != personaProperties.Surname)
				{
					if (surname == null)
					{
						// When no free surname is found, the army's fallback surname is used even
						// if taken, and a warning is logged.
						surname = Mission.DatabaseManager.PersonaManager.GetFallbackSurname((int)army).Name;
						ShortName name = marker.GetProperties<EntityProperties>().Name;
						Logger.Log(LogType.Warning, "No unique surname found for marker \"" + name + "\". Using non-unique surname \"" + surname + "\".");
					}
					commands.Add(new CommandChangeMarkerProperty(
						Mission,
						personaProperties,
						"Surname",
						surname));
					// Appearance, voice and rank all follow the final surname; the rank command is
					// added only when a rank exists.
					Appearance appearance = Mission.DatabaseManager.PersonaManager.GetAppearanceForSurname(surname);
					commands.Add(new CommandChangeMarkerProperty(
						Mission,
						personaProperties,
						"HeadModel",
						appearance.HeadModel));
					commands.Add(new CommandChangeMarkerProperty(
						Mission,
						personaProperties,
						"HeadTexture",
						appearance.HeadTexture));
					Voice voice = Mission.DatabaseManager.PersonaManager.GetVoiceForSurname(surname, (int)army);
					commands.Add(new CommandChangeMarkerProperty(
						Mission,
						personaProperties,
						"Voice",
						voice.Name));
					Rank rank = Mission.DatabaseManager.PersonaManager.GetRankForSurname(surname);
					if(rank != null)
						commands.Add(new CommandChangeMarkerProperty(
							Mission,
							personaProperties,
							"Rank",
							rank.Id));
				}
			}
			return commands;
		}

		public override IEnumerable<Command> GenerateCommandsOnChangeMarkerProperty(BaseProperties properties, string propertyName, object newValue)
		{
			List<Command> commands = new List<Command>();
			PersonaProperties personaProperties = properties as PersonaProperties;
			if (personaProperties != null)
			{
				if (propertyName == "Surname")
				{
					string surname = (string)newValue;
					// An empty surname produces no commands.
					if (surname != "")
					{
						// The taken set holds the new surname plus every persona's current one;
						// each name picked below is added too, so two clashing personas can't
						// receive the same replacement.
						Dictionary<string, bool> surnames = new Dictionary<string, bool>();
						surnames[surname] = true;
						foreach (Marker marker in MarkerManager.Markers)
						{
							PersonaProperties otherPersonaProperties = marker.GetProperties<PersonaProperties>();
							if (otherPersonaProperties != null)
								surnames[otherPersonaProperties.Surname] = true;
						}
						string newSurname = null;
						foreach (Marker marker in MarkerManager.Markers)
						{
							PersonaProperties otherPersonaProperties = marker.GetProperties<PersonaProperties>();
							// Every other persona already using the new surname gets a
							// replacement.
							if (otherPersonaProperties != null && otherPersonaProperties != personaProperties)
								if (otherPersonaProperties.Surname == surname)
								{
									Random randomNumberGenerator = new Random();
									// The clashing persona's own army filters its replacement
									// candidates.
									UnitsAspectManager.Army army = MarkerManager.UnitsAspectManager.DetermineArmy(otherPersonaProperties.GetMarker());
									ReadOnlyCollection<Surname> surnameCollection =
										Mission.DatabaseManager.PersonaManager.Surnames;
									const int maximumAttempts = 100;
									int surnameCount = surnameCollection.Count + maximumAttempts;
									for (int i = 0; i < surnameCount; ++i) 
									{
										//If we can't randomly hit a free surname we just walk the list.
										int randomIndex = (
											i >= surnameCount - surnameCollection.Count ? 
											surnameCollection.Count + i - surnameCount : 
											randomNumberGenerator.Next(surnameCollection.Count));
										Surname currentSurname = surnameCollection[randomIndex];
										if (currentSurname.Random && 
											(army == UnitsAspectManager.Army.Neutral || currentSurname.Army == (int)army) && 
											!surnames.ContainsKey(currentSurname.Name))
										{
											newSurname = currentSurname.Name;
											surnames[newSurname] = true;
											break;
										}
									}
									if (newSurname != null)
									{
										// The rename is returned as a command, so it runs together
										// with the triggering change.
										commands.Add(new CommandChangeMarkerProperty(
											Mission,
											otherPersonaProperties,
											"Surname",
											newSurname));
									}
									else
										Logger.Log(LogType.Warning, "No unique surname found for marker \"" + marker.Name + "\". Keeping non-unique surname \"" + otherPersonaProperties.Surname + "\".");
								}
						}
						Marker entityMarker = properties.GetMarker();
						// The persona manager is reached through the changed marker's mission.
						PersonaManager personaManager = (entityMarker.MarkerManager != null ? entityMarker.MarkerManager.Mission : null).DatabaseManager.PersonaManager;
						Appearance appearance = personaManager.GetAppearanceForSurname(surname);
						commands.Add(new CommandChangeMarkerProperty(
							Mission,
							personaProperties,
							"HeadModel",
							appearance.HeadModel));
						commands.Add(new CommandChangeMarkerProperty(
							Mission,
							personaProperties,
							"HeadTexture",
							appearance.HeadTexture));
						// The voice uses the army of the persona being changed, not of a renamed
						// one.
						UnitsAspectManager.Army personaArmy = MarkerManager.UnitsAspectManager.DetermineArmy(personaProperties.GetMarker());
						Voice voice = personaManager.GetVoiceForSurname(surname, (int)personaArmy);
						commands.Add(new CommandChangeMarkerProperty(
							Mission,
							personaProperties,
							"Voice",
							voice.Name));
						Rank rank = personaManager.GetRankForSurname(surname);
						if (rank != null)
							commands.Add(new CommandChangeMarkerProperty(
								Mission,
								personaProperties,
								"Rank",
								rank.Id));
					}
				}
			}
			return commands;
		}

		/// <summary>
		/// Returns the proposed surname if it is non-empty and not held by another persona;
		/// otherwise the first eligible surname in list order, with no randomness; null if none
		/// fits. It produces no commands.
		/// </summary>
		public string FindUniqueSurname(PersonaProperties personaProperties, string proposedSurname)
		{
			Dictionary<string, bool> surnames = new Dictionary<string, bool>();
			foreach (Marker marker in MarkerManager.Markers)
			{
				PersonaProperties currentPersonaProperties = marker.GetProperties<PersonaProperties>();
				if (currentPersonaProperties != null && currentPersonaProperties != personaProperties)
					surnames[currentPersonaProperties.Surname] = true;
			}
			if (proposedSurname.Length != 0 && !surnames.ContainsKey(proposedSurname))
				return proposedSurname;
			UnitsAspectManager.Army army = this.MarkerManager.UnitsAspectManager.DetermineArmy(personaProperties.GetMarker());
			foreach (Surname surname in Mission.DatabaseManager.PersonaManager.Surnames)
				if (surname.Random && (army == UnitsAspectManager.Army.Neutral || surname.Army == (int)army) && !surnames.ContainsKey(surname.Name))
					return surname.Name;
			return null;
		}

		/// <summary>
		/// Keeps ASCII letters and digits and drops a non-letter only at index 0, so "O'Neil"
		/// becomes "ONeil" while "-1a" still becomes "1a"; the result goes through
		/// UniqueNameGenerator.MakeNameUnique.
		/// </summary>
		private string GetEntityNameFromSurname(string surname)
		{
			string entityName = "";
			for (int i = 0; i < surname.Length; ++i)
			{
				char c = surname[i];
				if (c >= 128)
					continue;
				if (i == 0 && !char.IsLetter(c))
					continue;
				if (!char.IsLetterOrDigit(c))
					continue;
				entityName += c;
			}
			UniqueNameGenerator uniqueNameGenerator = new UniqueNameGenerator(15, 'I');
			return uniqueNameGenerator.MakeNameUnique(entityName);
		}
	}

}
