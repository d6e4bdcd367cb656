/* Component manager: starts the other components through COMPO_INIT_LIST. */
#include "Sample.h"

int cm__Entry(INIT_STRUCT *pInitStruct)
{
	return 0;
}
