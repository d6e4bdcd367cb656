namespace WordFiltering
{
	/// <summary>
	/// Case-insensitive trie of blocked words; the root's end-of-word flag doubles as the empty
	/// marker.
	/// </summary>
	class WordFilter
	{
		#region property
		WordTrie.TrieNode root;

		WordTrie.TrieNode GetRoot() { return root; }

		void SetRoot(WordTrie.TrieNode node) { root = node; }

		char replacementChar;
		#endregion

		#region constructor
		internal WordFilter()
		{
			replacementChar = '*';

			WordTrie.TrieNode _root = new WordTrie.TrieNode(' ', 0, null);

			_root.SetIsEndOfWord(true);
			SetRoot(_root);
		}
		#endregion

		#region method
		internal void SetReplacementChar(char character)
		{
			replacementChar = character;
		}

		/// <summary>
		/// Returns the deepest node matching a prefix of the word, or the root if nothing matches;
		/// callers compare its depth to the length to tell a full match.
		/// </summary>
		internal WordTrie.TrieNode FindNode(string word)
		{
			WordTrie.TrieNode _currentNode = GetRoot();
			WordTrie.TrieNode _childNode;

			foreach (var value in word)
			{
				_childNode = _currentNode.FindChild(value);
				if (_childNode == null)
				{
					break;
				}
				_currentNode = _childNode;
			}

			return _currentNode;
		}

		/// <summary>
		/// Walks up from the node to the nearest node that ends a word, or the root if none does.
		/// </summary>
		private WordTrie.TrieNode FindLastMatch(WordTrie.TrieNode node)
		{
			while (!node.IsRoot() && !node.GetIsEndOfWord())
				node = node.GetParent();
			return node;
		}

		internal void AddWord(string word)
		{
			// 대문자 문자열로 치환
			string upperWord = word.ToUpper();

			// 루트 노드라면 Flag 설정 해제
			WordTrie.TrieNode _currentNode = FindNode(upperWord);

			// The root's flag means empty, so it is cleared once any word is added.
			if (_currentNode.IsRoot())
				_currentNode.SetIsEndOfWord(false);

			// 현재 노드 이후부터 문자를 붙임
			WordTrie.TrieNode _childNode;

			// Starts after the longest existing prefix; for "ABCD" with "AB" stored, only C and D
			// are appended.
			for (int i = _currentNode.GetDepth(); i < word.Length; ++i)
			{
				_childNode = new WordTrie.TrieNode(upperWord[i], _currentNode.GetDepth() + 1, _currentNode);
				_currentNode.children.Add(_childNode);
				_currentNode = _childNode;
			}

			// 플래그가 True 이면 이미 같은 단어가 포함되어있기 때문에 False
			// FALSE 이면 EndNode로 설정
			if (!_currentNode.GetIsEndOfWord())
			{
				_currentNode.SetIsEndOfWord(true);
			}
		}

		internal bool RemoveWord(string text)
		{
			// 대문자 문자열로 치환
			string word = text.ToUpper();

			// Compared against text.Length, assuming uppercasing keeps the length.
			WordTrie.TrieNode selectNode = FindNode(word);

			//트리에 존재하는 문자열이고 끝 노드일 경우만 처리
			if (selectNode.GetDepth() == text.Length && selectNode.GetIsEndOfWord())
			{
				WordTrie.TrieNode _currentNode = selectNode;
				WordTrie.TrieNode _parentNode = selectNode.GetParent();

				if (!selectNode.IsRoot())
					selectNode.SetIsEndOfWord(false);

				//빈노드라면 탈출, 최종 삭제할 노드의 부모 노드가 삭제될 시 문제 발생.
				while (!_currentNode.IsRoot() && _currentNode.children.Count == 0 && !_currentNode.GetIsEndOfWord())
				{
					// Prunes from the leaf upward while nodes are childless, indexing the word by
					// the parent's depth to name the child.
					_parentNode.RemoveChild(word[_parentNode.GetDepth()]);

					_currentNode = _parentNode;

					_parentNode = _parentNode.GetParent();
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// 해당 문장에서 단어를 치환을 하여 반환 Split을 사용하여, Replace에 임시저장 후 Join한 구문을 반환
		/// </summary>
		internal string ReplaceWords(string message)
		{
			// 문장을 띄어쓰기 기준으로 배열로 나누고 저장
			string[] before = string.Copy(message.ToUpper()).Split(' ');
			string[] _current = string.Copy(message).Split(' ');
			string _replaceValue;

			for (int i = 0; i < before.Length; ++i)
			{
				//탐색하고자 하는 단어가 트리에 존재하는지 찾기
				WordTrie.TrieNode _selectNode = FindLastMatch(FindNode(before[i]));

				//트리에 존재하는 문자열이고, 최하위 노드일 경우
				if (!_selectNode.IsRoot() && _selectNode.GetIsEndOfWord())
				{
					// 치환할 문자열을 길이만큼 만들어서 치환하고 만약 치환해도 단어가 부족할 경우 기존 단어를 덧붙임
					_replaceValue = new string(replacementChar, _selectNode.GetDepth());
					// Only the matched prefix is masked; with "BAD" blocked, "badly" becomes
					// "***ly".
					_current[i] = _replaceValue + _current[i].Substring(_selectNode.GetDepth());
				}
			}

			return string.Join(" ", _current);
		}

		/// <summary>
		/// 해당 문장에서 띄어쓰기를 제외하고 단어를 탐색하여 치환한 뒤 반환
		/// </summary>
		internal string Filter(string message)
		{
			// Spaces are dropped for matching and reinserted at their original positions at the
			// end.
			var _origin2 = message.Split(' ');

			//'원본 문자열 => 모두 대문자로 변경한 문자열' 리스트 쌍을 만문자열로 만들기
			string _onlyWord = string.Join("", _origin2);
			string _onlyWordUCase = _onlyWord.ToUpper();
			//원본 문장열을 만들기 위한 리스트
			System.Text.StringBuilder _filterMessage = new System.Text.StringBuilder();
			//탐색용 리스트
			System.Text.StringBuilder _currentWord = new System.Text.StringBuilder();

			//현재 단어에서 사용할 루트 노드와 치환할 단어가 return될 string
			WordTrie.TrieNode _root = FindNode("");
			string _replaceToString;

			for (int i = 0; i < _onlyWordUCase.Length; ++i)
			{
				//처음 루트 노드에서 현 문자가 존재하는지 탐색
				WordTrie.TrieNode _tempNode = _root.FindChild(_onlyWordUCase[i]);

				//트리에 존재하지 않으면 현재 문자열을 검사하고 문자 다시 붙이기
				if (_tempNode == null)
				{
					//현재 노드에서 지점에서 한가지의 키워드라도 탐색이 완료되어 곧 문자열을 리플레이스할 수 있을 경우
					if (!_root.IsRoot() && _root.GetIsEndOfWord())
					{
						_replaceToString = new string(replacementChar, _root.GetDepth());
						_filterMessage.Append(_replaceToString);

						// After masking a match, the current character is re-read from the root so
						// it can start the next word.
						--i;
					}
					//탐색중
					else
					{
						//아직 탐색할 가치가 있으면 잡n문자열 : Root 노드의 깊이가 0보다 크면 한번 이상 탐색했다는 의미
						if (_root.GetDepth() > 0)
						{
							// A partial match failed; the longest complete match inside it is masked,
							// otherwise its characters are emitted unmasked, and the rest is retried
							// from the root.
							WordTrie.TrieNode _matchNode = FindLastMatch(_root);
							if (!_matchNode.IsRoot())
							{
								_filterMessage.Append(replacementChar, _matchNode.GetDepth());
								i -= _root.GetDepth() - _matchNode.GetDepth();
								_currentWord.Clear();
							}
							--i;
						}
						//처음 탐색한 결과니 그대로 문자열 붙이기
						else
						{
							_currentWord.Append(_onlyWord[i]);
						}

						_filterMessage.Append(_currentWord);
					}

					_currentWord.Clear();
					_root = FindNode("");
				}
				//트리에 존재하면
				else
				{
					//다음 노드로 이동하고 일단 문자열을 붙이기
					_root = _tempNode;
					_currentWord.Append(_onlyWord[i]);

					//만약 입력한 문자가 최하위 노드일 경우, 리플레이스 시키기
					if (i >= _onlyWordUCase.Length - 1)
					{
						if (!_root.IsRoot() && _root.GetIsEndOfWord())
						{
							_replaceToString = new string(replacementChar, _root.GetDepth());
							_filterMessage.Append(_replaceToString);
							_currentWord.Clear();
						}
						else
						{
							WordTrie.TrieNode _matchNode = FindLastMatch(_root);
							if (!_matchNode.IsRoot())
							{
								_filterMessage.Append(replacementChar, _matchNode.GetDepth());
								i -= _root.GetDepth() - _matchNode.GetDepth();
								_root = FindNode("");
							}
							else
							{
								_filterMessage.Append(_currentWord);
							}
							_currentWord.Clear();
						}
					}
				}
			}

			int rank = 0;

			// Reinserts one space after each segment; "ab cd" yields offsets 2 then 5 in the
			// rebuilt text.
			for (int i = 0; i < _origin2.Length - 1; ++i)
			{
				rank += _origin2[i].Length;
				_filterMessage.Insert(rank, " ");
				++rank;
			}

			return _filterMessage.ToString();
		}

		internal bool ContainsWord(string word)
		{
			var _selectedNode = FindNode(word.ToUpper());

			//문자열이 막아둔 단어라면 참
			if (!_selectedNode.IsRoot() && _selectedNode.GetIsEndOfWord() && _selectedNode.GetDepth() == word.Length)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Leaves only the root, which becomes the empty marker again.
		/// </summary>
		internal void Clear()
		{
			GetRoot().ClearChildren();
			GetRoot().SetIsEndOfWord(true);
		}

		internal bool IsEmpty()
		{
			return GetRoot().GetIsEndOfWord();
		}
		#endregion
	}
}
