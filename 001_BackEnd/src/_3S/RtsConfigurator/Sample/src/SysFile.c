/* File access shared by all systems. */
#include "Sample.h"

int SysFile__Entry(INIT_STRUCT *pInitStruct)
{
	return SysFileOSInit();
}
