/*
 * Bundles a reflected member, a type and a resolved flag; a default instance holds nulls and
 * false.
 */
using System;
using System.Reflection;
namespace Reflection
{
	internal struct MemberEntry
	{
		public MemberInfo Member;

		public bool IsResolved;

		public Type TargetType;
	}
}
