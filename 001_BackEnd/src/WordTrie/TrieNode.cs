/*
 * Defines the trie node used by WordFilter. Each node holds one character, its depth, its parent
 * and an unsorted child list. The node at depth 0 is the root, and its end-of-word flag doubles as
 * an empty marker.
 */
namespace WordTrie
{
	class TrieNode
	{
		#region class member
		internal System.Collections.Generic.List<TrieNode> children;

		char nodeValue;

		internal char Value
		{
			get { return nodeValue; }
			set { nodeValue = value; }
		}

		int depth;

		internal int GetDepth() { return depth; }
		internal void SetDepth(int newDepth) { depth = newDepth; }

		TrieNode parent;

		internal TrieNode GetParent() { return parent; }
		internal void SetParent(TrieNode newParent) { parent = newParent; }

		bool isEndOfWord;

		internal bool GetIsEndOfWord() { return isEndOfWord; }
		internal void SetIsEndOfWord(bool flag) { isEndOfWord = flag; }
		#endregion

		#region constructor
		public TrieNode(char character, int nodeDepth, TrieNode parentNode)
		{
			Value = character;
			children = new System.Collections.Generic.List<TrieNode>();

			SetDepth(nodeDepth);
			SetParent(parentNode);

			SetIsEndOfWord(false);
		}
		#endregion

		#region member method
		/// <summary>
		/// Depth alone identifies the root, so only the root may have depth 0.
		/// </summary>
		internal bool IsRoot()
		{
			return GetDepth() == 0;
		}

		/// <summary>
		/// Linear scan that returns the first child with exactly this character, or null.
		/// </summary>
		internal TrieNode FindChild(char character)
		{
			foreach (TrieNode child in children)
				if (child.Value == character)
					return child;

			return null;
		}

		internal void RemoveChild(char character)
		{
			TrieNode child = FindChild(character);

			if (child != null)
			{
				children.Remove(child);
			}

			// A node left childless is marked end-of-word, so an emptied root reads as empty
			// again.
			SetIsEndOfWord(GetIsEndOfWord() | children.Count == 0);
		}

		internal void ClearChildren()
		{
			children.Clear();
			SetIsEndOfWord(true);
		}
		#endregion
	}
}
