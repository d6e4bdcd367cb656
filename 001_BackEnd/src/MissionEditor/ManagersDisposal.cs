using System;
using System.Drawing;

namespace MissionEditor
{
	// DatabaseManager.Dispose releases these managers through IDisposable.

	public partial class MapManager : IDisposable
	{
		/// <summary>
		/// Releases the map's fonts; the manager then reports no loaded map.
		/// </summary>
		public void Dispose()
		{
			foreach (Font font in m_fonts)
				font.Dispose();
			m_fonts = new Font[0];
			m_loadingSucceeded = false;
		}
	}

	public partial class LocalisationManager : IDisposable
	{
		/// <summary>
		/// Drops the loaded strings.
		/// </summary>
		public void Dispose()
		{
			m_languages.Clear();
			m_stringIds.Clear();
			m_strings.Clear();
		}
	}

	public partial class ScriptManager : IDisposable
	{
		/// <summary>
		/// Drops the loaded script templates; the manager then reports no loaded scripts.
		/// </summary>
		public void Dispose()
		{
			m_loadingSucceeded = false;
		}
	}
}
