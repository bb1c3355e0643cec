/* Stand-in for the Windows kernel32 calls on the programs' start paths (GetFullPathNameW,
   GetNativeSystemInfo, GlobalMemoryStatusEx), answered from this machine's own figures. */
#include <stdint.h>
#include <string.h>
#include <stdio.h>
#include <unistd.h>
#include <sys/sysinfo.h>

typedef uint16_t WCHAR;

/* Appends the UTF-8 text s to the UTF-16 buffer out at *n (BMP and surrogate pairs). */
static void append_utf8(WCHAR *out, size_t *n, const char *s)
{
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more == 3 ? 0x07 : more == 2 ? 0x0F : more == 1 ? 0x1F : 0x7F;
        while (more-- > 0 && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; out[(*n)++] = 0xD800 | (c >> 10); out[(*n)++] = 0xDC00 | (c & 0x3FF); }
        else out[(*n)++] = (WCHAR)c;
    }
}

static int is_sep(WCHAR c) { return c == '/' || c == '\\'; }

/* The path made absolute against the working folder, '.' and '..' resolved, '/' between names. */
uint32_t GetFullPathNameW(const WCHAR *path, uint32_t length, WCHAR *buffer, WCHAR **filePart)
{
    static WCHAR full[65536];
    char cwd[16384];
    size_t n = 0, i = 0, len = 0;
    if (path == NULL || path[0] == 0) return 0;
    while (path[len]) len++;
    if (!is_sep(path[0])) {
        if (getcwd(cwd, sizeof cwd) == NULL) return 0;
        append_utf8(full, &n, cwd);
        if (n > 0 && full[n - 1] == '/') n--;
    }
    while (i < len && n < sizeof full / sizeof full[0] - 2) {
        size_t start, seg;
        while (i < len && is_sep(path[i])) i++;
        start = i;
        while (i < len && !is_sep(path[i])) i++;
        seg = i - start;
        if (seg == 0 || (seg == 1 && path[start] == '.')) continue;
        if (seg == 2 && path[start] == '.' && path[start + 1] == '.') {
            while (n > 0 && full[n - 1] != '/') n--;
            if (n > 0) n--;
            continue;
        }
        full[n++] = '/';
        for (; start < i && n < sizeof full / sizeof full[0] - 1; start++) full[n++] = path[start];
    }
    if (n == 0) full[n++] = '/';
    if (is_sep(path[len - 1]) && full[n - 1] != '/') full[n++] = '/';
    if (n + 1 > length) return (uint32_t)(n + 1);
    memcpy(buffer, full, n * sizeof(WCHAR));
    buffer[n] = 0;
    if (filePart != NULL) {
        size_t last = n;
        while (last > 0 && buffer[last - 1] != '/') last--;
        *filePart = last < n ? buffer + last : NULL;
    }
    return (uint32_t)n;
}

typedef struct {
    uint16_t wProcessorArchitecture, wReserved;
    uint32_t dwPageSize;
    void *lpMinimumApplicationAddress, *lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    uint32_t dwNumberOfProcessors, dwProcessorType, dwAllocationGranularity;
    uint16_t wProcessorLevel, wProcessorRevision;
} SYSTEM_INFO;

void GetNativeSystemInfo(SYSTEM_INFO *info)
{
    long cpus = sysconf(_SC_NPROCESSORS_ONLN), page = sysconf(_SC_PAGESIZE);
    memset(info, 0, sizeof *info);
#if defined(__x86_64__)
    info->wProcessorArchitecture = 9;  /* AMD64 */
    info->dwProcessorType = 8664;
#elif defined(__aarch64__)
    info->wProcessorArchitecture = 12; /* ARM64 */
#elif defined(__i386__)
    info->wProcessorArchitecture = 0;  /* INTEL */
    info->dwProcessorType = 586;
#else
    info->wProcessorArchitecture = 0xFFFF;
#endif
    info->dwPageSize = (uint32_t)page;
    info->dwAllocationGranularity = (uint32_t)page;
    info->lpMinimumApplicationAddress = (void *)(uintptr_t)page;
    info->lpMaximumApplicationAddress = (void *)(((uintptr_t)1 << (sizeof(void *) == 8 ? 47 : 31)) - page - 1);
    info->dwNumberOfProcessors = (uint32_t)cpus;
    info->dwActiveProcessorMask = cpus >= (long)(8 * sizeof(uintptr_t)) ? ~(uintptr_t)0 : (((uintptr_t)1 << cpus) - 1);
}

typedef struct {
    uint32_t dwLength, dwMemoryLoad;
    uint64_t ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile;
    uint64_t ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

int GlobalMemoryStatusEx(MEMORYSTATUSEX *status)
{
    struct sysinfo si;
    unsigned long pages = 0;
    FILE *statm;
    if (status == NULL || status->dwLength != sizeof *status || sysinfo(&si) != 0) return 0;
    status->ullTotalPhys = (uint64_t)si.totalram * si.mem_unit;
    status->ullAvailPhys = (uint64_t)(si.freeram + si.bufferram) * si.mem_unit;
    status->ullTotalPageFile = status->ullTotalPhys + (uint64_t)si.totalswap * si.mem_unit;
    status->ullAvailPageFile = status->ullAvailPhys + (uint64_t)si.freeswap * si.mem_unit;
    status->dwMemoryLoad = status->ullTotalPhys == 0 ? 0
        : (uint32_t)(100 - status->ullAvailPhys * 100 / status->ullTotalPhys);
    status->ullTotalVirtual = (uint64_t)1 << (sizeof(void *) == 8 ? 47 : 31);
    if ((statm = fopen("/proc/self/statm", "r")) != NULL) {
        if (fscanf(statm, "%lu", &pages) != 1) pages = 0;
        fclose(statm);
    }
    status->ullAvailVirtual = status->ullTotalVirtual - (uint64_t)pages * sysconf(_SC_PAGESIZE);
    status->ullAvailExtendedVirtual = 0;
    return 1;
}
