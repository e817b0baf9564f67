/* STAND-IN for the HD camera itself (a device this project cannot have): one camera's
 * state kept in memory and its text protocol, shared by the USB driver stand-in
 * (hdcamapi.c) and the Ethernet listener (camera_tcp.c). */
#ifndef CAMERA_H
#define CAMERA_H

#include <stddef.h>

#define CAMERA_MAX_PARAMS 64

typedef struct camera {
    char names[CAMERA_MAX_PARAMS][32];
    char values[CAMERA_MAX_PARAMS][256];
    int nparams;
    int regs[4][1024];                  /* register spaces F, I, S and E */
    unsigned char eeprom[256];
    unsigned char *flash;               /* blocks * block_size bytes */
    int blocks, block_size;
    char cmd[512];                      /* command bytes until '\r' */
    size_t cmd_len;
    unsigned char *recv;                /* bytes that follow UPLOAD&<len>.<sum> or UP <block>&<len> */
    size_t recv_len, recv_need;
    int recv_block;                     /* -1: firmware upload */
    long recv_checksum;
    unsigned char *out;                 /* reply bytes not yet read */
    size_t out_len, out_pos;
} camera;

void camera_init(camera *c);
void camera_reset_io(camera *c);
void camera_input(camera *c, const unsigned char *data, size_t n);
size_t camera_output(camera *c, unsigned char *buf, size_t max);

#endif
