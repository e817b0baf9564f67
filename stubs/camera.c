/* STAND-IN for the HD camera itself: see camera.h. A command is ASCII ending in '\r'; a
 * reply is lines ending in '\n' closed by an empty line, and an error reply is one line
 * starting with "CameraERR:". Binary replies give the byte count as such a reply, then the bytes. */
#include "camera.h"

#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define FLASH_BLOCKS 32
#define FLASH_BLOCK_SIZE 1024

static const char *defaults[][2] = {
    {"lucamserial", "INVALID"}, {"IsCameraSerialProgrammed", "NO"}, {"CSerialNumber", "NONE"},
    {"MAC", "FF:FF:FF:FF:FF:FF"}, {"Model", "1"}, {"HardwareVersion", "1"}, {"PixelCorrection", "0"},
    {"FullWidth", "64"}, {"FullHeight", "48"}, {"Exposure", "100"}, {"ImagerCount", "1"},
};

static int find(camera *c, const char *name)
{
    for (int i = 0; i < c->nparams; i++)
        if (strcmp(c->names[i], name) == 0)
            return i;
    return -1;
}

static const char *get(camera *c, const char *name)
{
    int i = find(c, name);
    return i < 0 ? NULL : c->values[i];
}

static void set(camera *c, const char *name, const char *value)
{
    int i = find(c, name);
    if (i < 0) {
        if (c->nparams == CAMERA_MAX_PARAMS)
            return;
        i = c->nparams++;
        snprintf(c->names[i], sizeof c->names[i], "%s", name);
    }
    snprintf(c->values[i], sizeof c->values[i], "%s", value);
}

static int get_int(camera *c, const char *name)
{
    const char *v = get(c, name);
    return v ? atoi(v) : 0;
}

/* A new session: what was half sent or not yet read is dropped. */
void camera_reset_io(camera *c)
{
    free(c->recv);
    c->recv = NULL;
    c->recv_len = c->recv_need = 0;
    c->cmd_len = 0;
    c->out_len = c->out_pos = 0;
}

void camera_init(camera *c)
{
    memset(c, 0, sizeof *c);
    for (size_t i = 0; i < sizeof defaults / sizeof defaults[0]; i++)
        set(c, defaults[i][0], defaults[i][1]);
    c->regs[0][0] = 0x0105;             /* FPGA version 5, development type 1 */
    c->eeprom[0] = 192;                 /* programmed: marker 192, byte 4 set */
    c->eeprom[4] = 1;
    c->blocks = FLASH_BLOCKS;
    c->block_size = FLASH_BLOCK_SIZE;
    c->flash = malloc((size_t)c->blocks * c->block_size);
    memset(c->flash, 0xFF, (size_t)c->blocks * c->block_size);
}

static void emit(camera *c, const void *data, size_t n)
{
    if (c->out_pos == c->out_len)
        c->out_pos = c->out_len = 0;
    c->out = realloc(c->out, c->out_len + n);
    memcpy(c->out + c->out_len, data, n);
    c->out_len += n;
}

/* A text reply is its lines, then the empty line that closes it; an error reply is its
 * one line, with no empty line after it. */
#define reply(c, ...) say(c, "\n\n", __VA_ARGS__)
#define error(c, ...) say(c, "\n", __VA_ARGS__)
static void say(camera *c, const char *end, const char *fmt, ...) __attribute__((format(printf, 3, 4)));
static void say(camera *c, const char *end, const char *fmt, ...)
{
    char line[2048];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(line, sizeof line, fmt, ap);
    va_end(ap);
    emit(c, line, strlen(line));
    emit(c, end, strlen(end));
}

static void binary_reply(camera *c, const unsigned char *data, size_t n)
{
    reply(c, "%zu", n);
    emit(c, data, n);
}

static void version_text(camera *c, char *buf, size_t n)
{
    snprintf(buf, n, "HD GigE Camera Version 5.1.13:03/27/2013: Ver%s: NAND flash status: Pages: %d: "
             "Erase Blocks: %d: Page Size: %d: Hardware: %s:", get(c, "Model"), c->blocks, c->blocks / 4,
             c->block_size, get(c, "HardwareVersion"));
}

/* Pixel (x, y) of the test image: a gradient that starts at the Exposure setting. */
static unsigned char pixel(camera *c, int x, int y)
{
    return (unsigned char)(get_int(c, "Exposure") + x + y);
}

static void send_image(camera *c, const char *format)
{
    int w = get_int(c, "FullWidth"), h = get_int(c, "FullHeight");
    size_t n;
    unsigned char *img;
    if (w <= 0 || h <= 0) {
        error(c, "CameraERR: bad image size %dx%d", w, h);
        return;
    }
    if (strcmp(format, "BMP") == 0) {
        size_t row = ((size_t)w * 3 + 3) & ~(size_t)3;
        n = 54 + row * h;
        img = calloc(1, n);
        unsigned int v[] = {(unsigned int)n, 0, 54, 40, (unsigned int)w, (unsigned int)h};
        img[0] = 'B'; img[1] = 'M';
        for (int k = 0; k < 6; k++)
            for (int b = 0; b < 4; b++)
                img[2 + 4 * k + b] = (unsigned char)(v[k] >> (8 * b));
        img[26] = 1;                    /* planes */
        img[28] = 24;                   /* bits per pixel */
        for (int y = 0; y < h; y++)     /* rows are stored bottom-up */
            for (int x = 0; x < w; x++)
                memset(img + 54 + (size_t)(h - 1 - y) * row + (size_t)x * 3, pixel(c, x, y), 3);
    } else {
        int bytes = strcmp(format, "RAW") == 0 ? 1 : strcmp(format, "RGB") == 0 ? 3
                  : strcmp(format, "RAW16") == 0 ? 2 : 0;
        if (bytes == 0) {
            error(c, "CameraERR: unknown image format %s", format);
            return;
        }
        n = (size_t)w * h * bytes;
        img = calloc(1, n);
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++) {
                unsigned char *p = img + ((size_t)y * w + x) * bytes;
                if (bytes == 2)         /* 16-bit little endian, the value in the top bits */
                    p[1] = pixel(c, x, y);
                else
                    memset(p, pixel(c, x, y), bytes);
            }
    }
    binary_reply(c, img, n);
    free(img);
}

static void send_xml_model(camera *c)
{
    const char *model = getenv("HDCAM_STUB_XML");
    if (model && strcmp(model, "0") == 0) {
        error(c, "CameraERR: no XML model");
        return;
    }
    reply(c, "<?xml version=\"1.0\"?>\n<Camera>\n  <ModelId>%s</ModelId>\n  <ImagerCount>%d</ImagerCount>\n</Camera>",
          get(c, "Model"), get_int(c, "ImagerCount"));
}

static void command(camera *c, char *cmd)
{
    char text[1024], *eq, type[2];
    int a, b;
    long len, sum;

    if (strncmp(cmd, "GET:", 4) == 0) {
        const char *v = get(c, cmd + 4);
        if (strcmp(cmd + 4, "VERSION") == 0) {
            version_text(c, text, sizeof text);
            v = text;
        }
        if (v)
            reply(c, "%s=%s", cmd + 4, v);
        else
            error(c, "CameraERR: unknown parameter %s", cmd + 4);
    } else if (strncmp(cmd, "SET:", 4) == 0 && (eq = strchr(cmd, '=')) != NULL) {
        *eq = 0;
        set(c, cmd + 4, eq + 1);
        reply(c, "OK");
    } else if (sscanf(cmd, "RW:%d:%d:%1[FISE]", &a, &b, type) == 3 && a >= 0 && a < 1024) {
        c->regs[strchr("FISE", type[0]) - "FISE"][a] = b;
        reply(c, "OK");
    } else if (sscanf(cmd, "RR:%1[FISE]:%d", type, &a) == 2 && a >= 0 && a < 1024) {
        reply(c, "%d", c->regs[strchr("FISE", type[0]) - "FISE"][a]);
    } else if (strcmp(cmd, "VERSION") == 0) {
        version_text(c, text, sizeof text);
        reply(c, "%s", text);
    } else if (strcmp(cmd, "READY_") == 0) {
        reply(c, "TRUE FORCE_API");
    } else if (strcmp(cmd, "RESET") == 0 || strcmp(cmd, "SOFTRESET") == 0) {
        reply(c, "OK");
    } else if (strcmp(cmd, "XMW") == 0) {
        send_xml_model(c);
    } else if (strncmp(cmd, "PROGRAM_", 8) == 0) {
        char mac[64], year[16], week[16], count[16];
        if (sscanf(cmd + 8, "%63[^,],%15[^,],%15[^,],%15s", mac, year, week, count) != 4) {
            error(c, "CameraERR: bad PROGRAM_ command");
            return;
        }
        set(c, "MAC", mac);
        snprintf(text, sizeof text, "SN-%s%s%s", year, week, count);
        set(c, "lucamserial", text);
        set(c, "IsCameraSerialProgrammed", "YES");
        reply(c, "OK");
    } else if (strncmp(cmd, "HARDVERSION_", 12) == 0) {
        set(c, "HardwareVersion", cmd + 12);
        reply(c, "OK");
    } else if (strncmp(cmd, "PIXEL_", 6) == 0) {
        set(c, "PixelCorrection", cmd + 6);
        reply(c, "PixelCorrection=%s", cmd + 6);
    } else if (sscanf(cmd, "UPLOAD&%ld.%ld", &len, &sum) == 2 && len > 0) {
        c->recv_need = (size_t)len;
        c->recv_block = -1;
        c->recv_checksum = sum;
    } else if (strncmp(cmd, "UPLOAD&", 7) == 0) {
        send_image(c, cmd + 7);
    } else if (sscanf(cmd, "DOWN %d", &a) == 1) {
        if (a < 0 || a >= c->blocks)
            error(c, "CameraERR: no flash block %d", a);
        else
            binary_reply(c, c->flash + (size_t)a * c->block_size, c->block_size);
    } else if (sscanf(cmd, "UP %d&%ld", &a, &len) == 2) {
        if (a < 0 || a >= c->blocks || len <= 0 || len > c->block_size)
            error(c, "CameraERR: bad flash write %d, %ld bytes", a, len);
        else {
            c->recv_need = (size_t)len;
            c->recv_block = a;
        }
    } else if (sscanf(cmd, "ERASE %d", &a) == 1 && a >= 0 && a < c->blocks) {
        memset(c->flash, 0xFF, (size_t)(a + 1) * c->block_size);
        reply(c, "OK");
    } else {
        error(c, "CameraERR: unknown command %s", cmd);
    }
}

/* The bytes announced by an upload command have all arrived. */
static void received(camera *c)
{
    if (c->recv_block >= 0) {
        memcpy(c->flash + (size_t)c->recv_block * c->block_size, c->recv, c->recv_len);
        reply(c, "OK");
    } else {
        unsigned int sum = 0;           /* the inverted 32-bit sum of the bytes */
        for (size_t i = 0; i < c->recv_len; i++)
            sum += c->recv[i];
        if ((int)~sum == c->recv_checksum)
            reply(c, "Upgrade Complete");
        else
            error(c, "CameraERR: upgrade checksum %d does not match %ld", (int)~sum, c->recv_checksum);
    }
    free(c->recv);
    c->recv = NULL;
    c->recv_len = c->recv_need = 0;
}

void camera_input(camera *c, const unsigned char *data, size_t n)
{
    for (size_t i = 0; i < n; i++) {
        if (c->recv_need > 0) {
            size_t take = c->recv_need - c->recv_len < n - i ? c->recv_need - c->recv_len : n - i;
            c->recv = realloc(c->recv, c->recv_len + take);
            memcpy(c->recv + c->recv_len, data + i, take);
            c->recv_len += take;
            i += take - 1;
            if (c->recv_len == c->recv_need)
                received(c);
        } else if (data[i] == '\r') {
            c->cmd[c->cmd_len] = 0;
            c->cmd_len = 0;
            command(c, c->cmd);
        } else if (c->cmd_len < sizeof c->cmd - 1) {
            c->cmd[c->cmd_len++] = (char)data[i];
        }
    }
}

size_t camera_output(camera *c, unsigned char *buf, size_t max)
{
    size_t n = c->out_len - c->out_pos < max ? c->out_len - c->out_pos : max;
    memcpy(buf, c->out + c->out_pos, n);
    c->out_pos += n;
    return n;
}
