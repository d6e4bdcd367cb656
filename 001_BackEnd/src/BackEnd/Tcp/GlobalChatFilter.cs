/*
 * Holds one shared WordFilter of banned chat words. Words are added or cleared here, and Filtering
 * masks each match in a message with the replacement character, which is '*' unless changed.
 */
using WordFiltering;

namespace BackEnd.Tcp
{
	public class GlobalChatFilter
	{
		#region Static Variables
		static WordFilter _chatFilter;
		#endregion

		#region Static Constructor
		static GlobalChatFilter()
		{
			_chatFilter = new WordFilter();
		}
		#endregion

		#region Static Properties
		/// <summary>
		/// Reads the trie root's end-of-word flag, which is set while no word is stored.
		/// </summary>
		public static bool IsEmpty
		{
			get
			{
				return _chatFilter.IsEmpty();
			}
		}
		#endregion

		#region Static Method
		public static void AddChatFilter(string word)
		{
			_chatFilter.AddWord(word);
		}

		public static string Filtering(string message)
		{
			return _chatFilter.Filter(message);
		}

		public static void SetChatFilterReplacementChar(char replacementChar)
		{
			_chatFilter.SetReplacementChar(replacementChar);
		}

		public static void Clear()
		{
			_chatFilter.Clear();
		}
		#endregion
	}
}
