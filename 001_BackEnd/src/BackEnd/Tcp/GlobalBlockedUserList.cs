/*
 * Keeps one process-wide list of blocked nicknames in a shared WordFilter trie. WordFilter
 * upper-cases each name, so adding, removing and checking ignore case.
 */
using WordFiltering;

namespace BackEnd.Tcp
{
	public class GlobalBlockedUserList
	{
		#region Static Variables
		static WordFilter _userList;
		#endregion

		#region Static Constructor
		static GlobalBlockedUserList()
		{
			_userList = new WordFilter();
		}
		#endregion

		#region Static Methods
		public static void AddUser(string nickName)
		{
			_userList.AddWord(nickName);
		}

		/// <summary>
		/// Returns false unless this exact nickname was stored.
		/// </summary>
		public static bool RemoveUser(string nickName)
		{
			return _userList.RemoveWord(nickName);
		}

		public static bool IsExists(string nickName)
		{
			return _userList.ContainsWord(nickName);
		}
		#endregion
	}
}
