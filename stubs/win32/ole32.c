/*
 * Stand-in for the Windows DLL ole32.dll, built as libole32.so for Mono on Linux.
 * It holds only the ole32 function the project calls on a path that runs here:
 *
 *   CLSIDFromProgID   (001 COMWrapper COMNative; callers 004 AMSDeviceList.cs:24, AuditTrail.cs:80/158,
 *                      005 InstanceManagerAndAuditTrail.cs:225/278)
 *
 * There is no COM and no class registry here, so no ProgID is registered: the CLSID is set to
 * CLSID_NULL and the answer is REGDB_E_CLASSNOTREG (0x80040154), as Windows answers for a ProgID
 * that is not in the registry. The callers then throw their own "CLSIDFromProgID failed w/err
 * 0x80040154" before Activator.CreateInstance(Type.GetTypeFromCLSID(..)) (which aborts Mono).
 * CoRegisterClassObject / CoResumeClassObjects / CoRevokeClassObject are not here: they are called
 * only from the COM server start in the WPF programs' OnStartup (003 App.xaml.cs:45, 005
 * App.xaml.cs:102), which does not run under Mono.
 */
#include <stdint.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

#define REGDB_E_CLASSNOTREG ((int32_t)0x80040154)
#define E_INVALIDARG        ((int32_t)0x80070057)

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;

/* progId is an LPCOLESTR (UTF-16) on Windows; it is not read here, so any marshalling works. */
EXPORT int32_t CLSIDFromProgID(const void *progId, GUID *clsid)
{
    if (!clsid) return E_INVALIDARG;
    memset(clsid, 0, sizeof *clsid);
    if (!progId) return E_INVALIDARG;
    return REGDB_E_CLASSNOTREG;
}
