/* Logger: adds entries to the log. */
#include <stdio.h>

void LogAdd(const char *pszText)
{
	puts(pszText);
}
