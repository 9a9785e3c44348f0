/*
 * Stand-in for the TELREVEX USB board and for its native USB access library (mpusbapi.dll, which
 * exists only on Windows). HEROMPUSBDrv's MPUSBDrv calls the functions below; Mono finds this
 * library as libmpusbapi.so next to HEROMPUSBDrv.dll.
 *
 * Each attached board is a file boardN.eep (N = 0, 1, ...) in the folder $MPUSB_BOARD_DIR: the
 * board's EEPROM image. The device count is the number of such files. When a board is first
 * opened its RAM map is loaded from that image; READ and WRITE packets work on the RAM map,
 * SAVE_EEPROM writes the RAM map back to the file, PROGRAM stores firmware bytes in boardN.flash.
 *
 * Packets are 64 bytes: [0] command, [1] data length, [2..4] address L, H, U, [5..] data.
 * The reply echoes the header, with the data read; a refused request sets bit 7 of the command.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PACKET 64
#define HEADER 5
#define MAX_BOARDS 16

enum { CMD_READ = 1, CMD_WRITE = 2, CMD_SAVE_EEPROM = 3, CMD_PROGRAM = 4 };

typedef struct {
    char path[1024];
    unsigned char *ram;
    long size;
    unsigned char reply[PACKET];
    int has_reply;
} board_t;

typedef struct { board_t *board; uint32_t dir; } pipe_t;

static board_t boards[MAX_BOARDS];

static void board_path(char *out, size_t n, uint32_t instance, const char *ext)
{
    const char *dir = getenv("MPUSB_BOARD_DIR");
    snprintf(out, n, "%s/board%u.%s", dir ? dir : ".", instance, ext);
}

uint32_t _MPUSBGetDeviceCount(const char *vid_pid)
{
    char path[1024];
    uint32_t n = 0;
    for (;;) {
        board_path(path, sizeof path, n, "eep");
        FILE *f = fopen(path, "rb");
        if (!f) return n;
        fclose(f);
        n++;
    }
}

static board_t *board_load(uint32_t instance)
{
    char path[1024];
    board_path(path, sizeof path, instance, "eep");
    for (int i = 0; i < MAX_BOARDS; i++)
        if (boards[i].ram && strcmp(boards[i].path, path) == 0) return &boards[i];
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    for (int i = 0; i < MAX_BOARDS; i++) {
        if (boards[i].ram) continue;
        board_t *b = &boards[i];
        fseek(f, 0, SEEK_END);
        b->size = ftell(f);
        fseek(f, 0, SEEK_SET);
        b->ram = calloc(1, b->size > 0 ? b->size : 1);
        if (fread(b->ram, 1, b->size, f) != (size_t)b->size) b->size = 0;
        strcpy(b->path, path);
        b->has_reply = 0;
        fclose(f);
        return b;
    }
    fclose(f);
    return NULL;
}

void *_MPUSBOpen(uint32_t instance, const char *vid_pid, const char *ep, uint32_t dir, uint32_t reserved)
{
    if (instance >= _MPUSBGetDeviceCount(vid_pid)) return (void *)-1;
    board_t *b = board_load(instance);
    if (!b) return (void *)-1;
    pipe_t *p = malloc(sizeof *p);
    p->board = b;
    p->dir = dir;
    return p;
}

int _MPUSBClose(void *h)
{
    if (h == NULL || h == (void *)-1) return 0;
    free(h);
    return 1;
}

static int board_execute(board_t *b, const unsigned char *req, unsigned char *rep)
{
    long addr = req[2] | (req[3] << 8) | (req[4] << 16);
    int len = req[1];
    memcpy(rep, req, HEADER);
    switch (req[0]) {
    case CMD_READ:
        if (len > PACKET - HEADER || addr + len > b->size) return 0;
        memcpy(rep + HEADER, b->ram + addr, len);
        return 1;
    case CMD_WRITE:
        if (len > PACKET - HEADER || addr + len > b->size) return 0;
        memcpy(b->ram + addr, req + HEADER, len);
        return 1;
    case CMD_SAVE_EEPROM: {
        FILE *f = fopen(b->path, "wb");
        if (!f) return 0;
        int ok = fwrite(b->ram, 1, b->size, f) == (size_t)b->size;
        return fclose(f) == 0 && ok;
    }
    case CMD_PROGRAM: {
        char path[1024];
        if (len > PACKET - HEADER) return 0;
        snprintf(path, sizeof path, "%.*s.flash", (int)(strlen(b->path) - 4), b->path);
        FILE *f = fopen(path, "r+b");
        if (!f) f = fopen(path, "w+b");
        if (!f) return 0;
        fseek(f, addr, SEEK_SET);
        int ok = fwrite(req + HEADER, 1, len, f) == (size_t)len;
        return fclose(f) == 0 && ok;
    }
    }
    return 0;
}

uint32_t _MPUSBWrite(void *h, const void *data, uint32_t len, uint32_t *sent, uint32_t ms)
{
    pipe_t *p = h;
    if (p == NULL || p == (void *)-1 || p->dir != 0 || len < HEADER) return 0;
    unsigned char req[PACKET] = {0};
    memcpy(req, data, len > PACKET ? PACKET : len);
    memset(p->board->reply, 0, PACKET);
    if (!board_execute(p->board, req, p->board->reply)) p->board->reply[0] = req[0] | 0x80;
    p->board->has_reply = 1;
    if (sent) *sent = len > PACKET ? PACKET : len;
    return 1;
}

uint32_t _MPUSBRead(void *h, void *data, uint32_t len, uint32_t *got, uint32_t ms)
{
    pipe_t *p = h;
    if (p == NULL || p == (void *)-1 || p->dir != 1 || !p->board->has_reply) return 0;
    uint32_t n = len > PACKET ? PACKET : len;
    memcpy(data, p->board->reply, n);
    p->board->has_reply = 0;
    if (got) *got = n;
    return 1;
}
