/* Stand-in for the Windows ole32 call on 175's start path (CoInitializeSecurity). There is no COM
   here, so there is no process-wide COM security to set: the call succeeds (S_OK). */
#include <stdint.h>

int32_t CoInitializeSecurity(void *pSecDesc, int32_t cAuthSvc, void *asAuthSvc, void *pReserved1,
                             int32_t dwAuthnLevel, int32_t dwImpLevel, void *pAuthList,
                             int32_t dwCapabilities, void *pReserved3)
{
    return 0;
}
