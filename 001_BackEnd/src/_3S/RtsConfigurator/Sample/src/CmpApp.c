/* The application: runs its cycle and logs through CmpLog when that component is present. */
#include "Sample.h"
#include "Sample_NotImpl.h"

int CmpApp__Entry(INIT_STRUCT *pInitStruct)
{
	return 0;
}

void CmpAppCycle(void)
{
#ifndef CMPLOG_NOTIMPLEMENTED
	LogAdd("cycle");
#endif
}
