/* Stand-in, not the Windows API: the setupapi.dll, hid.dll and kernel32.dll calls that Hid makes,
 * for Mono on Linux. Each file in the folder named by HID_STUB_DIR is one present HID device: its
 * path is the device path, its name holds the ids (vid_1234&pid_5678), and every report written
 * to the device is appended to the file. */
#include <dirent.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define INVALID_HANDLE_VALUE ((void *)-1)

typedef struct { int count; char paths[64][512]; } DevSet;
typedef struct { int cbSize; unsigned char guid[16]; int flags; intptr_t reserved; } InterfaceData;
typedef struct { int size; uint16_t vendorId, productId, version; } Attributes;
typedef struct { int fd; char path[512]; } Handle;

void HidD_GetHidGuid(unsigned char *guid)
{
    static const unsigned char hid[16] = { 0xb2, 0x55, 0x1e, 0x4d, 0x6f, 0xf1, 0xcf, 0x11,
                                           0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 };
    memcpy(guid, hid, 16);
}

void *SetupDiGetClassDevs(const void *classGuid, const void *enumerator, void *hwndParent, int flags)
{
    DevSet *set = calloc(1, sizeof(DevSet));
    const char *dir = getenv("HID_STUB_DIR");
    DIR *d = dir ? opendir(dir) : NULL;
    struct dirent *e;
    while (d && set->count < 64 && (e = readdir(d)) != NULL)
        if (e->d_name[0] != '.')
            snprintf(set->paths[set->count++], 512, "%s/%s", dir, e->d_name);
    if (d)
        closedir(d);
    return set;
}

int SetupDiEnumDeviceInterfaces(DevSet *set, void *devInfo, const void *classGuid, int index, InterfaceData *data)
{
    if (index < 0 || index >= set->count)
        return 0;
    memcpy(data->guid, classGuid, 16);
    data->flags = 1;
    data->reserved = index;
    return 1;
}

int SetupDiGetDeviceInterfaceDetail(DevSet *set, InterfaceData *data, char *detail, int detailSize,
                                    int *requiredSize, void *devInfo)
{
    const char *path = set->paths[data->reserved];
    int need = 4 + (int)strlen(path) + 1;
    if (requiredSize)
        *requiredSize = need;
    if (!detail || detailSize < need)
        return 0;
    strcpy(detail + 4, path);
    return 1;
}

int SetupDiDestroyDeviceInfoList(DevSet *set)
{
    free(set);
    return 1;
}

void *CreateFile(const char *name, uint32_t access, uint32_t share, void *security, uint32_t disposition,
                 uint32_t flags, void *templateFile)
{
    int fd = open(name, O_WRONLY | O_APPEND);
    if (fd < 0)
        return INVALID_HANDLE_VALUE;
    Handle *h = malloc(sizeof(Handle));
    h->fd = fd;
    snprintf(h->path, sizeof h->path, "%s", name);
    return h;
}

static int id_after(const char *name, const char *key)
{
    const char *p = strstr(name, key);
    return p ? (int)strtol(p + 4, NULL, 16) : -1;
}

int HidD_GetAttributes(Handle *h, Attributes *attributes)
{
    const char *name = strrchr(h->path, '/') + 1;
    int vid = id_after(name, "vid_"), pid = id_after(name, "pid_");
    if (vid < 0 || pid < 0)
        return 0;
    attributes->vendorId = (uint16_t)vid;
    attributes->productId = (uint16_t)pid;
    attributes->version = 0;
    return 1;
}

int WriteFile(Handle *h, const void *buffer, uint32_t length, uint32_t *written, void *overlapped)
{
    ssize_t n = write(h->fd, buffer, length);
    if (written)
        *written = n < 0 ? 0 : (uint32_t)n;
    return n == (ssize_t)length;
}

int CloseHandle(Handle *h)
{
    close(h->fd);
    free(h);
    return 1;
}
