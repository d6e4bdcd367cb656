/*
 * Searches the from/to pairs depth-first for the fewest transforms that turn start into end. Each
 * transform whose from equals the current string recurses on its to, and the shortest chain
 * returned gets that transform prepended. The result is null when end cannot be reached and an
 * empty list when start already equals end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MissionEditor
{
	class ShortestStringTransform
	{
		public struct Transform
		{
			public string from;
			public string to;

			public Transform(string from, string to)
			{	this.from = from;
				this.to = to;
			}
		}

		public static List<Transform> Find(string start, string end, List<Transform> transforms)
		{	return FindInternal(start, end, transforms, 0);
		}


		private static List<Transform> FindInternal(string start, string end, List<Transform> transforms, int depth)
		{
			// Without this limit, a loop among the transforms would recurse without end.
			if (depth > 100)
			{	throw new Exception("Too deep recursion when searching for string transforms. Check for possible loops in transforms.");
			}

			if (start == end)
			{	return new List<Transform>();
			}

			int shortestLength = int.MaxValue;
			List<Transform> result = null;

			foreach (Transform transform in transforms)
			{
				if (transform.from == start)
				{
					List<Transform> recResult = FindInternal(transform.to, end, transforms, depth + 1);
					// Only a strictly shorter chain replaces the current one, so ties keep the
					// first found.
					if (recResult != null && recResult.Count < shortestLength)
					{
						shortestLength = recResult.Count;
						recResult.Insert(0, transform);
						result = recResult;
					}
				}
			}

			return result;
		}
	}
}
