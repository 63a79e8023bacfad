/*
 * Stand-in for the phone's Iphlpapi.dll, a device library that is not on this machine: its
 * GetAdaptersInfo as AlvaLin.isConnectionAllowedForAutoUpdate reads it. Built as libIphlpapi.so
 * beside AlvaLin.exe, where Mono finds it for DllImport("Iphlpapi.dll").
 *
 * It answers one record of the phone's IP_ADAPTER_INFO (640 bytes), zeroed but for the adapter
 * name at byte 8 and the type at byte 416, taken from this machine's first interface that is not
 * loopback: 23 (PPP, a cellular link) for a ppp or wwan interface, else 6 (Ethernet).
 */
#include <ifaddrs.h>
#include <net/if.h>
#include <string.h>

#define RECORD_SIZE 640
#define ERROR_BUFFER_OVERFLOW 111
#define ERROR_NO_DATA 232

int GetAdaptersInfo(unsigned char *buffer, int *size)
{
	struct ifaddrs *list, *a;
	int res = ERROR_NO_DATA;

	if (buffer == NULL || *size < RECORD_SIZE) {
		*size = RECORD_SIZE;
		return ERROR_BUFFER_OVERFLOW;
	}
	if (getifaddrs(&list) != 0)
		return ERROR_NO_DATA;
	for (a = list; a != NULL; a = a->ifa_next) {
		if (a->ifa_flags & IFF_LOOPBACK)
			continue;
		memset(buffer, 0, RECORD_SIZE);
		strncpy((char *)buffer + 8, a->ifa_name, 259);
		buffer[416] = strncmp(a->ifa_name, "ppp", 3) == 0 || strncmp(a->ifa_name, "wwan", 4) == 0 ? 23 : 6;
		res = 0;
		break;
	}
	freeifaddrs(list);
	return res;
}
