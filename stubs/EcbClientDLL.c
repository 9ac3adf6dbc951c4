/* Stand-in for EcbClientDLL.dll: the comm-server client that drives a USB-CAN
 * interface and the ECU behind it. No socket, no CAN: one ECU's memory is held
 * in this process, loaded from the image file named by env var ECU_IMAGE.
 * No image (unset/unreadable) = no interface present.
 * Build: gcc -shared -fPIC -O2 -o libEcbClientDLL.so stubs/EcbClientDLL.c
 *
 * Image format (header u32 fields little-endian):
 *   0  char[8] magic "ECUIMG01"
 *   8  u32 memory base address      12 u32 memory size (bytes)
 *   16 u32 static table start       20 u32 logger stop cmd cell (1 byte)
 *   24 u32 logger clear cmd cell    28 u32 logger run state cell (1 byte)
 *   32 u32 erase feedback cell      36 u32 data begin cell (4 bytes)
 *   40 u32 data end cell (4 bytes)  44 memory bytes [size], ECU byte order
 * A cell address outside the memory (e.g. 0xFFFFFFFF) means "no such cell".
 * Firmware behaviour: stop=1 -> run 0, stop=0 -> run 1; clear=1 -> clear reads 2,
 * run 0, erase feedback rises 0..255 over ERASE_MS, then data end = data begin,
 * clear 0, run 1. The interface's permission key carries no logger permissions. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <time.h>

#define ERASE_MS 3000
#define KEY_LOGGER_BYTE 0x0d

enum { STOP, CLR, RUN, FB, BEGIN, END, NCELLS };

static char *img_path;
static unsigned char *mem;
static uint32_t base, size, table, cell[NCELLS];
static int connected, locked, erasing, baud;
static short ids;
static long long erase_t0;

static long long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000LL + t.tv_nsec / 1000000;
}

static uint32_t le32(const unsigned char *p)
{
    return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24;
}

static unsigned char *at(uint32_t a, int n)
{
    if (!mem || n <= 0 || a < base || (uint64_t)(a - base) + n > size) return NULL;
    return mem + (a - base);
}

/* (re)load the ECU when ECU_IMAGE names another file than the loaded one */
static int present(void)
{
    const char *p = getenv("ECU_IMAGE");
    unsigned char h[44];
    FILE *f;
    if (p && img_path && !strcmp(p, img_path)) return mem != NULL;
    free(mem); free(img_path);
    mem = NULL; img_path = p ? strdup(p) : NULL; erasing = 0;
    if (!p || !(f = fopen(p, "rb"))) return 0;
    if (fread(h, 1, 44, f) == 44 && !memcmp(h, "ECUIMG01", 8)) {
        base = le32(h + 8); size = le32(h + 12); table = le32(h + 16);
        for (int i = 0; i < NCELLS; i++) cell[i] = le32(h + 20 + 4 * i);
        if ((mem = malloc(size ? size : 1)) && fread(mem, 1, size, f) != size) {
            free(mem);
            mem = NULL;
        }
    }
    fclose(f);
    return mem != NULL;
}

static int ecu(void)
{
    return connected && present();
}

static void set_cell(int c, unsigned char v)
{
    unsigned char *p = at(cell[c], 1);
    if (p) *p = v;
}

/* advance the erase started by clear=1 to the current wall time */
static void tick(void)
{
    unsigned char *b, *e;
    long long el;
    if (!erasing) return;
    el = now_ms() - erase_t0;
    set_cell(CLR, 2);
    set_cell(RUN, 0);
    set_cell(FB, el >= ERASE_MS ? 255 : (unsigned char)(el * 255 / ERASE_MS));
    if (el < ERASE_MS) return;
    erasing = 0;
    if ((b = at(cell[BEGIN], 4)) && (e = at(cell[END], 4))) memcpy(e, b, 4);
    set_cell(CLR, 0);
    set_cell(RUN, 1);
}

static int hit(int c, uint32_t a, int n)
{
    return at(cell[c], 1) && cell[c] >= a && cell[c] - a < (uint32_t)n;
}

unsigned char ecbObj_isConnected(void)
{
    return connected;
}

unsigned char ecbObj_openCommunication(const char *ipAddress, unsigned short port)
{
    (void)port;
    connected = ipAddress != NULL;
    return connected;
}

unsigned char ecbObj_closeCommunication(void)
{
    connected = locked = 0;
    return 1;
}

unsigned char ecbObj_GetID(const char *clientName, short *client_Id)
{
    if (!connected || !clientName || !client_Id) return 0;
    *client_Id = ++ids;
    return 1;
}

unsigned char ecbObj_SetLock(void)
{
    locked = connected;
    return locked;
}

unsigned char ecbObj_IsMyTurn(void)
{
    return connected && locked;
}

unsigned char ecbObj_SetUnlock(void)
{
    locked = 0;
    return connected;
}

unsigned char ecbObj_interfaceIsPresent(void)
{
    return ecu();
}

unsigned char ecbObj_clearBufferInterface(void)
{
    return ecu();
}

unsigned char ecbObj_setSpacingTransmissionTime(int spt)
{
    return ecu() && spt >= 0;
}

unsigned char ecbObj_setCANInterfaceParametersOLD(int idCANBase, int idCANMask, int BaudRate, unsigned char *BaudrateChanged)
{
    (void)idCANBase; (void)idCANMask;
    if (!ecu() || BaudRate <= 0) return 0;
    if (BaudrateChanged) *BaudrateChanged = BaudRate != baud;
    baud = BaudRate;
    return 1;
}

unsigned char ecbObj_setCommIntefaceSettingsWithExtID(int idCANBase, int idCANMask, int BaudRate, unsigned char *BaudrateChanged,
    unsigned char outBus, unsigned char *busSet, unsigned char ExtendedIDFlag, int extID_18BitsMSB)
{
    (void)ExtendedIDFlag; (void)extID_18BitsMSB;
    if (!ecbObj_setCANInterfaceParametersOLD(idCANBase, idCANMask, BaudRate, BaudrateChanged)) return 0;
    if (busSet) *busSet = outBus;
    return 1;
}

/* key as read from the interface: no logger permission bits in byte 0x0d */
unsigned char ecbObj_readHwPermissionKeyWithFlag(unsigned char *arrayAutorizzazioni, int dimArrayAutorizzazioni, unsigned char realRead)
{
    (void)realRead;
    if (!ecu() || !arrayAutorizzazioni || dimArrayAutorizzazioni <= KEY_LOGGER_BYTE) return 0;
    memset(arrayAutorizzazioni, 0, dimArrayAutorizzazioni);
    return 1;
}

unsigned char ecbObj_getStaticTableStartAddress(unsigned char IN_CanId, short IN_ProtocolVersion,
    uint32_t *OUT_StaticTableStartAddress, int IN_ELVENOProtocol)
{
    (void)IN_CanId; (void)IN_ProtocolVersion; (void)IN_ELVENOProtocol;
    if (!ecu() || !OUT_StaticTableStartAddress) return 0;
    *OUT_StaticTableStartAddress = table;
    return 1;
}

unsigned char ecbObj_letturaBloccoMemoriaECU(unsigned char idDevice, uint32_t absAddress, int Nbytes, short dimLetturaStandard,
    unsigned char *bufferRead)
{
    unsigned char *p;
    (void)idDevice; (void)dimLetturaStandard;
    if (!ecu() || !bufferRead) return 0;
    tick();
    if (!(p = at(absAddress, Nbytes))) return 0;
    memcpy(bufferRead, p, Nbytes);
    return 1;
}

unsigned char ecbObj_WriteBufferPV1(unsigned char IN_CanId, uint32_t IN_ABSAddress, const unsigned char *IN_BytesToWrite,
    int32_t IN_NBytes, short IN_ProtocolVersion)
{
    unsigned char *p;
    (void)IN_CanId; (void)IN_ProtocolVersion;
    if (!ecu() || !IN_BytesToWrite) return 0;
    tick();
    if (!(p = at(IN_ABSAddress, IN_NBytes))) return 0;
    memcpy(p, IN_BytesToWrite, IN_NBytes);
    if (hit(STOP, IN_ABSAddress, IN_NBytes) && *at(cell[STOP], 1) <= 1 && !erasing)
        set_cell(RUN, !*at(cell[STOP], 1));
    if (hit(CLR, IN_ABSAddress, IN_NBytes)) {
        if (!erasing && *at(cell[CLR], 1) == 1) {
            erasing = 1;
            erase_t0 = now_ms();
        }
        tick();
    }
    return 1;
}
