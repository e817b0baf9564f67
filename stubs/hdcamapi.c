/* STAND-IN for the USB camera driver hdcamapi.dll (a device this project cannot have):
 * the HdCamNative functions the C# code calls, over cameras kept in memory (camera.c).
 * HDCAM_STUB_CAMERAS sets how many cameras it shows (default 1). Handles are 1-based
 * camera numbers. The Ex read and write take an offset into the caller's buffer. */
#include "camera.h"

#include <stdlib.h>
#include <string.h>

#define MAX_CAMERAS 8

typedef struct {
    unsigned int Fx2Firmware, NiosFirmware, Api[4], Driver[4];
} HdCamVersion;

typedef struct {
    unsigned int DeviceId;
    char SerialNum[64];
    char Path[2048];
    unsigned int SensorNum, CurrentSensorId;
} HdCamDevDescriptionEx;

typedef void (*HdCamEventCallback)(int context, int eventId);

static camera cameras[MAX_CAMERAS];
static int created[MAX_CAMERAS], opened[MAX_CAMERAS];
static int last_error;

enum { NoError, InvalidArgument, InvalidDevice, InvalidImager, InvalidDeviceHandle };

int HdCamNumDevice(void)
{
    const char *n = getenv("HDCAM_STUB_CAMERAS");
    int count = n ? atoi(n) : 1;
    return count < 0 ? 0 : count > MAX_CAMERAS ? MAX_CAMERAS : count;
}

static camera *device(int number)
{
    if (!created[number]) {
        camera_init(&cameras[number]);
        created[number] = 1;
    }
    return &cameras[number];
}

/* The camera behind an open handle, or NULL with the last error set. */
static camera *handle(int h)
{
    if (h < 1 || h > MAX_CAMERAS || !opened[h - 1]) {
        last_error = InvalidDeviceHandle;
        return NULL;
    }
    return device(h - 1);
}

int HdCamEnumDeviceEx(HdCamDevDescriptionEx *desc, unsigned int count)
{
    if (count > (unsigned int)HdCamNumDevice()) {
        last_error = InvalidArgument;
        return 0;
    }
    for (unsigned int i = 0; i < count; i++) {
        memset(&desc[i], 0, sizeof desc[i]);
        desc[i].DeviceId = 0x6500 + i;
        /* the camera's first parameter is its serial, lucamserial */
        strncpy(desc[i].SerialNum, device(i)->values[0], sizeof desc[i].SerialNum - 1);
        strcpy(desc[i].Path, "usb:hdcam/");
        desc[i].Path[strlen(desc[i].Path)] = (char)('0' + i);
        desc[i].SensorNum = 1;
        desc[i].CurrentSensorId = 1;
    }
    return 1;
}

int HdCamOpenDevice(int number)
{
    if (number < 0 || number >= HdCamNumDevice()) {
        last_error = InvalidDevice;
        return 0;
    }
    camera_reset_io(device(number));
    opened[number] = 1;
    return number + 1;
}

void HdCamCloseDevice(int h)
{
    if (handle(h))
        opened[h - 1] = 0;
}

int HdCamQueryVersion(int h, HdCamVersion *v)
{
    static const HdCamVersion version = {0x00010123, 5, {1, 4, 0, 0}, {2, 1, 3, 0}};
    if (!handle(h))
        return 0;
    *v = version;
    return 1;
}

int HdCamWriteToDeviceEx(int client, int h, int sensor, unsigned char *buf, int n, int offset)
{
    camera *c = handle(h);
    (void)client;
    if (!c)
        return -1;
    if (sensor < 1 || n < 0 || offset < 0) {
        last_error = sensor < 1 ? InvalidImager : InvalidArgument;
        return -1;
    }
    camera_input(c, buf + offset, (size_t)n);
    return n;
}

int HdCamReadFromDeviceEx(int *client, int h, int *sensor, unsigned char *buf, int n, int offset)
{
    camera *c = handle(h);
    *client = 0;
    *sensor = 1;
    if (!c)
        return -1;
    if (n < 0 || offset < 0) {
        last_error = InvalidArgument;
        return -1;
    }
    return (int)camera_output(c, buf + offset, (size_t)n);
}

int HdCamReadFromDevice(int *client, int h, int *sensor, unsigned char *buf, int n)
{
    return HdCamReadFromDeviceEx(client, h, sensor, buf, n, 0);
}

int HdCamReadEeprom(int h, unsigned int offset, unsigned char *buf, unsigned int *len)
{
    camera *c = handle(h);
    if (!c)
        return 0;
    if (offset > sizeof c->eeprom) {
        last_error = InvalidArgument;
        return 0;
    }
    if (*len > sizeof c->eeprom - offset)
        *len = sizeof c->eeprom - offset;
    memcpy(buf, c->eeprom + offset, *len);
    return 1;
}

int HdCamWriteEeprom(int h, unsigned int offset, const unsigned char *buf, unsigned int len)
{
    camera *c = handle(h);
    if (!c)
        return 0;
    if (offset > sizeof c->eeprom || len > sizeof c->eeprom - offset) {
        last_error = InvalidArgument;
        return 0;
    }
    memcpy(c->eeprom + offset, buf, len);
    return 1;
}

int HdCamGetLastError(void)
{
    return last_error;
}

int HdCamGetLastErrorFromDevice(int h)
{
    (void)h;
    return last_error;
}

/* The stand-in camera raises no events, so the callback is never called. */
int HdCamRegisterEventCallback(int h, int mask, HdCamEventCallback callback, int context)
{
    (void)mask;
    (void)callback;
    (void)context;
    return handle(h) ? h : 0;
}
