/*
 * Stand-in for the Windows DLL Mpr.dll, built as libMpr.so for Mono on Linux (the name keeps the
 * DllImport's case). It holds only the functions the project calls on a path that runs here:
 *
 *   WNetUseConnection, WNetCancelConnection2   (006 ConnectToRemote.cs; plain names, default
 *                                               charset, so strings arrive as UTF-8)
 *
 * There is no network redirector and there are no shares here, so nothing can be connected:
 * - WNetUseConnection: a remote name that is not "\\server[\share...]" -> ERROR_BAD_NET_NAME (67);
 *   a well-formed one -> ERROR_BAD_NETPATH (53, "the network path was not found"), what Windows
 *   answers for a server it cannot reach. NULL NETRESOURCE -> ERROR_INVALID_PARAMETER (87).
 * - WNetCancelConnection2: no connection ever exists -> ERROR_NOT_CONNECTED (2250), what Windows
 *   answers for a name that is not connected (ConnectToRemote expects this on its first drop).
 * ConnectToRemote maps these codes to its own messages (BadNetName, BadNetPath, NotConnected).
 */
#include <stdint.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

#define ERROR_BAD_NETPATH       53
#define ERROR_BAD_NET_NAME      67
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_CONNECTED     2250

/* NETRESOURCE as ConnectToRemote.NETRESOURCE marshals it (sequential class, by reference). */
typedef struct {
    int32_t dwScope, dwType, dwDisplayType, dwUsage;
    const char *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NETRESOURCE;

EXPORT int32_t WNetUseConnection(void *hwndOwner, const NETRESOURCE *nr, const char *password,
                                 const char *userId, uint32_t flags, char *accessName,
                                 uint32_t *bufferSize, uint32_t *result)
{
    (void)hwndOwner; (void)password; (void)userId; (void)flags; (void)accessName; (void)bufferSize;
    if (result) *result = 0;
    if (!nr) return ERROR_INVALID_PARAMETER;
    const char *r = nr->lpRemoteName;
    int unc = r && (r[0] == '\\' || r[0] == '/') && (r[1] == '\\' || r[1] == '/')
              && r[2] && r[2] != '\\' && r[2] != '/';
    return unc ? ERROR_BAD_NETPATH : ERROR_BAD_NET_NAME;
}

EXPORT int32_t WNetCancelConnection2(const char *name, uint32_t flags, int32_t force)
{
    (void)flags; (void)force;
    if (!name || !*name) return ERROR_INVALID_PARAMETER;
    return ERROR_NOT_CONNECTED;
}
