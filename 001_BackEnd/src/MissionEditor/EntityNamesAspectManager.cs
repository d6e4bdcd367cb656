/*
 * Keeps entity marker names unique and indexes markers by name. When a marker is added or renamed,
 * its requested name is passed through a unique-name generator, and the result is written back
 * onto the marker. The generated name is remembered in m_lastName so the later "added" or
 * "changed" notification can check that it was kept. Because of that shared field, each
 * OnMarkerAdding must be followed by its OnMarkerAdded, and each OnMarkerPropertyChanging by its
 * OnMarkerPropertyChanged, before another call of the same kind. Removing a marker hands its name
 * back to the generator and drops it from the index.
 */
using System.Collections.Generic;
using DataTypes;
using UniqueNameGeneration;

namespace MissionEditor
{
  public class EntityNamesAspectManager : MarkerAspectManager
  {
    public EntityNamesAspectManager(MarkerManager markerManager)
      : base(markerManager)
    {
    }

    /// <summary>
    /// Looks up the name index kept by OnMarkerAdding and OnMarkerPropertyChanged and returns null
    /// for an unknown name; a null name makes the dictionary lookup throw.
    /// </summary>
    public Marker FindMarkerByName(string name)
    {
      Marker marker = null;
      bool result = m_markersByName.TryGetValue(name, out marker);
      if(result == true)
      {
        return marker;
      }
      return null;
    }

    public override void OnMarkerAdding(Marker marker)
    {
      string txt = marker.GetProperties<EntityProperties>().Name.Text;
      // The requested name is replaced by the generator's unique form before indexing, so the
      // dictionary key is always the name the marker finally carries; Add throws if that key is
      // somehow already present.
      marker.GetProperties<EntityProperties>().Name = m_lastName =
        new ShortName(m_idGenerator.MakeNameUnique(txt));
      m_markersByName.Add(marker.GetProperties<EntityProperties>().Name.Text, marker);
    }

    public override void OnMarkerAdded(Marker marker)
    {
      // Compares against the name generated in OnMarkerAdding; any other code that renamed the
      // marker in between trips this check.
      if(marker.GetProperties<EntityProperties>().Name.Text != m_lastName.Text)
      {
        throw new InternalError("Marker name changed between EntityNamesAspectManager"
          + "::OnMarkerAdding and EntityNamesAspectManager::OnMarkerAdded.");
      }
    }

    public override void OnMarkerRemoved(Marker marker)
    {
      m_idGenerator.FreeName(marker.GetProperties<EntityProperties>().Name.Text);
      m_markersByName.Remove(marker.GetProperties<EntityProperties>().Name.Text);
    }

    public override void OnMarkerPropertyChanging(Marker marker, BaseProperties properties, string propertyName, ref object newValue)
    {
      if(properties is EntityProperties && propertyName == "Name")
      {
        string txt = ((ShortName)newValue).Text;
        // The current name is handed back to the generator before the new text is made unique, and
        // the result goes out through the ref parameter, so the unique form is what the property
        // stores.
        m_idGenerator.FreeName(marker.GetProperties<EntityProperties>().Name.Text);
        m_lastName = new ShortName(m_idGenerator.MakeNameUnique(txt));
        newValue = m_lastName;
      }
    }

    public override void OnMarkerPropertyChanged(Marker marker, BaseProperties properties, string propertyName, object previousValue)
    {
      if(properties is EntityProperties && propertyName == "Name")
      {
        //the EntityNamesAspectManager::OnMarkerPropertyChanging invocation should have been
        //made within the command execution, so m_lastName variable should contain the newly
        //generated marker name
        if(marker.GetProperties<EntityProperties>().Name.Text != m_lastName.Text)
        {
          throw new InternalError("Marker name changed between EntityNamesAspectManager"
          + "::OnMarkerPropertyChanging and EntityNamesAspectManager::OnMarkerPropertyChanged.");
        }
        //if the marker name was generated to be unique, the old name can be safely removed
        //from the dictionary
        m_markersByName.Remove(((ShortName)previousValue).Text);
        // Add throws if another marker is already indexed under the new name.
        m_markersByName.Add(marker.GetProperties<EntityProperties>().Name.Text, marker);
      }
    }

    /// <summary>
    /// Valid names have 1 to 15 characters, all ASCII, with a letter first and only letters or
    /// digits after it; for example "Tank2" passes, while "2Tank" and "Tank_2" fail.
    /// </summary>
    public static bool VerifyEntityName(string name)
    {
      //check for name length
      if((name.Length == 0) || (name.Length > 15))
        return false;

      for(int i = 0; i < name.Length; ++i)
      {
          // This check has to come first because char.IsLetter and char.IsLetterOrDigit also
          // accept non-ASCII letters, such as accented ones.
          if(name[i] > 127)
              return false;
      }

      //check if entity name is a first char (letter) optionally followed by letters, numbers
      for(int i = 0; i < name.Length; ++i)
      {
        if(i == 0 && (!char.IsLetter(name[i])))
          return false;
        else
          if(!char.IsLetterOrDigit(name[i]))
            return false;
      }

      return true;
    }

    private bool m_idGenInProgress = false;
    private readonly UniqueNameGenerator m_idGenerator = new UniqueNameGenerator(15, 'I');
    private ShortName m_lastName;
    private readonly Dictionary<string, Marker> m_markersByName = new Dictionary<string, Marker>();
  }
}
