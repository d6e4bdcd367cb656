/* File access on Linux. */
#include <stdio.h>

int SysFileOSInit(void)
{
	return 0;
}

FILE *SysFileOpen(const char *pszName)
{
	return fopen(pszName, "rb");
}
