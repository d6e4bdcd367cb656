// Stand-in for the maker's UniqueNameGeneration library (not to be had): hands out names that are
// unique among those it has handed out and not freed.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UniqueNameGeneration
{
	public class UniqueNameGenerator
	{
		readonly int m_maxLength;
		readonly char m_separator;
		readonly HashSet<string> m_taken = new HashSet<string>();

		/// <param name="maxLength">The longest name handed out.</param>
		/// <param name="separator">Put between a name and the number that makes it unique.</param>
		public UniqueNameGenerator(int maxLength, char separator)
		{
			m_maxLength = maxLength;
			m_separator = separator;
		}

		/// <summary>
		/// Reserves and returns the name when it is free (cut to the maximum length); otherwise the
		/// name, less any number it already carries, followed by the separator and the lowest
		/// number that makes it free, cut so that the whole fits the maximum length.
		/// </summary>
		public string MakeNameUnique(string name)
		{
			if (name.Length > m_maxLength)
				name = name.Substring(0, m_maxLength);
			if (m_taken.Add(name))
				return name;

			string stem = name;
			int sep = stem.LastIndexOf(m_separator);
			if (sep > 0 && sep < stem.Length - 1 && IsDigits(stem.Substring(sep + 1)))
				stem = stem.Substring(0, sep);
			for (int n = 1; ; ++n)
			{
				string suffix = m_separator + n.ToString(CultureInfo.InvariantCulture);
				if (suffix.Length >= m_maxLength)
					throw new InvalidOperationException("No unique name is left for \"" + name + "\".");
				string candidate = (stem.Length + suffix.Length > m_maxLength ? stem.Substring(0, m_maxLength - suffix.Length) : stem) + suffix;
				if (m_taken.Add(candidate))
					return candidate;
			}
		}

		/// <summary>Makes the name available again.</summary>
		public void FreeName(string name)
		{
			m_taken.Remove(name);
		}

		static bool IsDigits(string s)
		{
			foreach (char c in s)
				if (c < '0' || c > '9')
					return false;
			return true;
		}
	}
}
