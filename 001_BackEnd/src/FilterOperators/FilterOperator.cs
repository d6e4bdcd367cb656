/*
 * Operators are numbered from 1, so default(FilterOperator) is 0 and matches no member.
 */
using BackEnd.GalvovelNewtonsoft.Json.Shims;

namespace FilterOperators
{
	internal enum FilterOperator
	{
		EQ = 1,
		NE,
		GT,
		GE,
		LT,
		LE,
		BETWEEN,
		NOT_NULL,
		NULL,
		CONTAINS,
		NOT_CONTAINS,
		BEGINS_WITH
	}

}
