/*
 * QuaroroSimApi.c - a stand-in for the simulator scanner's native driver (QuaroroSimApi.dll),
 * so that the project can run without the device. It is not the maker's driver.
 *
 * Build: gcc -shared -fPIC -O2 -Wall -o QuaroroSimApi.dll stubs/QuaroroSimApi.c
 * (an ELF shared object with the Windows name; Mono loads it from beside the device assembly).
 *
 * It exports every call ScannerApi.cs imports (cdecl, int results, C# bool = int32, strings
 * char*, natural LP64 layout) and behaves like one scanner: it keeps the state such a device
 * keeps - the scan state machine (IDLE, FEED, HOLD, COMPLETE, ERROR), sensors, item, ID-card and
 * MSR swipe counters, a hopper, the stored configuration, an EEPROM, FPGA registers, the signal
 * button - and answers every command from that state. Licences are always refused: a licence
 * write is refused and SIM_ValidateLicenseCode accepts no code, so no licensed feature (OCR,
 * batch rates) is granted.
 *
 * The track:
 *  - SCAN_FEED_ITEM picks a sheet from the hopper (an ID card comes from the card slot) and the
 *    item travels for TRANSPORT_MS; it then ends COMPLETE, or HOLD when fed for a decision. The
 *    item completes by time and the next status call sees it; a SCAN_WAIT with a wait sleeps
 *    until then (at most its wait) and answers TIMEOUT while the item is still moving.
 *  - The hopper holds HOPPER_SIZE sheets and the feeder sensor (0x08) is set while it is not
 *    empty, so a batch ends with the last sheet. An empty hopper is refilled (the operator puts
 *    in a new stack) when a new feed starts, or after RELOAD_MS of idling, so that repeated runs
 *    and a doc-detect wait after a batch both work.
 *  - Feeding while an item is held jams: ERROR, scan error 0x0A, mid-track sensor set, until
 *    SCAN_CLEAR_ERROR or GEN_RESET.
 *  - SIM_LoadItemBuffers moves the last completed item's data into the buffers that
 *    SIM_GetImage and SIM_GetCodeline read, as the driver does after each wait.
 */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdarg.h>
#include <string.h>
#include <time.h>
#include <pthread.h>

/* ---- Structures, as ScannerApi.cs / Rdmpostypes.cs marshal them ---- */
typedef struct { uint32_t JpegQuality, ConstraintQuality, ConstraintQualityMin, ConstraintQualityMax,
                 ConstraintSizeMin, ConstraintSizeMax; int32_t ConstraintResult, ConstraintEnabled; } ECX_JPEG_PROPERTIES;
typedef struct { uint32_t Surface, Targetdpi; int32_t LittleEndian, CardScan; uint32_t IqaResults, Color;
                 int32_t Compressed, ThresholdId; ECX_JPEG_PROPERTIES Jpeg;
                 uint32_t ImageWidth, ImageHeight, ImageSize; unsigned char *Image; } ECX_IMAGEDATA;
typedef struct { int32_t Enabled; uint32_t OmniFont, ResultLength, OptionsResults; char Id[100];
                 char RecognitionResult[256]; unsigned char ConfidenceResults[256]; } ECX_OCR_ZONE_RESULTS;
typedef struct { int32_t Enabled; uint32_t ReferenceEdge, XOffset, YOffset, XLength, YLength, Orientation, Type;
                 void *Data; uint32_t DataSize; } ECX_VIRTUAL_ENDORSEMENT;
typedef struct { char Amount[16], Irn[32], Merchant[32], Micrline[128], Ownercode[32], Firmware[16], ScannerSerialNumber[20];
                 ECX_OCR_ZONE_RESULTS OcrZoneResults[10]; ECX_VIRTUAL_ENDORSEMENT VirtualEndorsement; } ECX_METADATA;
typedef struct { char RawCodeline[128], AccountNumber[128], Amount[128], BankNumber[128], EPC[128], SerialNumber[128],
                 CheckNumber[128], TranCode[128], TransitNumber[128], OnUs[128];
                 uint32_t WaveformSize; unsigned char *Waveform; } ECX_MICRDATA;
typedef struct { char ZoneId[100]; int32_t OmniFont, X, Y, W, H, Orientation; uint32_t ResultLength, OptionsResults;
                 char RecognitionResult[256]; unsigned char ConfidenceResults[256]; } ECX_OCR_ZONE;
typedef struct { void *RawDataPointer; int32_t RawDataSize, Parse; char Data[128], PrimaryAccountNumber[128],
                 ExpirationDate[128], ServiceCode[128], AdditionalData[128], DiscretionaryData[128], Name[128],
                 FirstName[128], MiddleInitial[128], Surname[128]; } ECX_MSR_TRACK;
typedef struct { unsigned char *Bmp; int32_t BmpSize; } ECX_ENDORSE_BMP;

/* Sizes and offsets that the managed side expects (checked with Marshal.SizeOf/OffsetOf). */
_Static_assert(sizeof(ECX_IMAGEDATA) == 88 && offsetof(ECX_IMAGEDATA, Jpeg) == 32 &&
               offsetof(ECX_IMAGEDATA, ImageWidth) == 64 && offsetof(ECX_IMAGEDATA, Image) == 80, "ECX_IMAGEDATA");
_Static_assert(sizeof(ECX_METADATA) == 6608 && offsetof(ECX_METADATA, VirtualEndorsement) == 6560, "ECX_METADATA");
_Static_assert(sizeof(ECX_MICRDATA) == 1296 && offsetof(ECX_MICRDATA, WaveformSize) == 1280 &&
               offsetof(ECX_MICRDATA, Waveform) == 1288, "ECX_MICRDATA");
_Static_assert(sizeof(ECX_MSR_TRACK) == 1296 && offsetof(ECX_MSR_TRACK, Data) == 16, "ECX_MSR_TRACK");
_Static_assert(sizeof(ECX_ENDORSE_BMP) == 16 && sizeof(ECX_OCR_ZONE) == 644, "ECX_ENDORSE_BMP, ECX_OCR_ZONE");

/* ---- Constants ---- */
enum { ST_IDLE = 0x1, ST_FEED = 0x2, ST_HOLD = 0x4, ST_COMPLETE = 0x6, ST_ERROR = 0xF };
enum { R_OK = 16, R_TIMEOUT = 32, R_INVALID_STATE = 0xD2, R_INVALID_PARAMETER = 0xDD, R_UNDEFINED_CMD = 0xDF };
enum { E_FAIL = -1, E_INVALID_PARAMS = -2, E_UNINIT = -3, E_DATA_NOT_READY = -22 };  /* agent results */
enum { CFG_DOUBLEFEED = 0x1D2E, CFG_FRANK = 0x7D28, CFG_MERCHANT = 0xFD20, CFG_OWNER = 0xCD23,
       CFG_TIFFENDIAN = 0x6D29, CFG_MICRFONT = 0x5D2A, CFG_LICENCE = 0x4D2B };
#define VERSION       0x01020304u   /* agent and RCP version, shown as 1.2.3.4 */
#define SERIAL        "4102030405067"
#define HOPPER_SIZE   5
#define TRANSPORT_MS  200
#define RELOAD_MS     1000
#define EEPROM_SIZE   0x8000        /* clean-cycle records live at 0x7C00..0x7C53 */
#define LICENCES      8

static const char *caps[][2] = {
    {"Board", "1"}, {"ImageType", "ID"}, {"EndorseImagingType", "None"}, {"Duplex", "Yes"}, {"Micr", "Yes"},
    {"EndorserType", "Inkjet"}, {"FeederConfig", "Auto"}, {"FrankType", "Yes"}, {"Ccd", "200/300 DPI Dual"},
    {"SignalButton", "Yes"}, {"CodeLine", "E-13B,CMC-7"}, {"Model", "EC-9000"}, {"Speed", "60"},
    {"Msr", "3-Track"}, {"Firmware", "1.2.3.4"}, {"Printer", "Yes"}, {"ComPort", "0"}, {"SerialNumber", SERIAL},
    {"NoiseCleaner", "None"}, {"Display", "None"}, {"Usb", "2.0"}, {"Imager", "1"}, {"K2", "None"},
};

/* ---- Device state ---- */
static struct {
    int started, state, scan_error, midtrack, hold, card;   /* track; card: item in track is an ID card */
    long long done_at, idle_since;                           /* ms, CLOCK_MONOTONIC */
    uint32_t items, cards, endorse_dots, hopper;             /* counters reported by SCAN_WAIT */
    uint32_t endorse_bmp_dots, pending_dots;                 /* loaded endorsement, dots for the moving item */
    int done_valid, done_card; uint32_t done_number;         /* last completed item, on the device */
    int buf_valid, buf_card; uint32_t buf_number;            /* item data in the driver's buffers */
    int msr_armed, msr_data; uint32_t swipes;                /* MSR */
    int button; uint32_t presses;                            /* signal button */
    uint32_t printed, indications, motor_seconds[2];
    unsigned char df_factory, df_level, frank_off, frank_len, micr_font, fpga[256], vc[2], beeper[2], indication[2];
    uint16_t tiff_endian;
    char merchant[32], owner[32];
    uint32_t licence[LICENCES];                              /* no code is ever stored */
    unsigned char eeprom[EEPROM_SIZE];                       /* starts zeroed: records read "n/a", 0, 0 */
} D = { .state = ST_IDLE, .hopper = HOPPER_SIZE, .df_factory = 100, .df_level = 0xFF,
        .frank_off = 0xFF, .frank_len = 0xFF, .micr_font = 14, .tiff_endian = 0xFFA3 };

#define SET(field, ...) snprintf(field, sizeof field, __VA_ARGS__)

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char trace[512];
static unsigned char big[4 + EEPROM_SIZE];                   /* large replies: EEPROM read, CCD dump */
static unsigned char tiff[5][10240];                          /* one image per surface, kept by the driver */
static unsigned char wave[1024];                              /* raw MICR waveform */
static unsigned char endorse_bmp[4096];
static char msr_raw[3][128];

static void tracef(const char *fmt, ...)     /* caller holds the lock */
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(trace, sizeof trace, fmt, ap);
    va_end(ap);
}

static int note(int rc, const char *fmt, ...)  /* takes the lock, records the trace, returns rc */
{
    va_list ap;
    pthread_mutex_lock(&lock);
    va_start(ap, fmt);
    vsnprintf(trace, sizeof trace, fmt, ap);
    va_end(ap);
    pthread_mutex_unlock(&lock);
    return rc;
}

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

static void sleep_ms(long long ms)
{
    struct timespec ts = { ms / 1000, (ms % 1000) * 1000000 };
    nanosleep(&ts, NULL);
}

static void put16(unsigned char *p, unsigned v) { p[0] = v & 0xFF; p[1] = (v >> 8) & 0xFF; }
static void put32(unsigned char *p, uint32_t v) { put16(p, v & 0xFFFF); put16(p + 2, v >> 16); }

static uint32_t dots(const unsigned char *p, unsigned n)
{
    uint32_t d = 0;
    while (n--) d += __builtin_popcount(*p++);
    return d;
}

static void go_idle(void)
{
    D.state = ST_IDLE; D.scan_error = 0; D.midtrack = 0; D.pending_dots = 0;
    D.idle_since = now_ms();
}

/* Moves the device on in time: a travelling item completes, an idle empty hopper is refilled. */
static void advance(void)
{
    long long t = now_ms();
    if (D.state == ST_FEED && t >= D.done_at) {
        if (D.card) D.cards++; else D.items++;
        D.endorse_dots += D.pending_dots; D.pending_dots = 0;
        D.done_valid = 1; D.done_card = D.card; D.done_number = D.card ? D.cards : D.items;
        D.state = D.hold ? ST_HOLD : ST_COMPLETE;
        D.midtrack = D.hold;                      /* a held item waits at mid-track */
    }
    if (D.state == ST_IDLE && D.hopper == 0 && t - D.idle_since >= RELOAD_MS)
        D.hopper = HOPPER_SIZE;
}

/* The 32-byte scan status of SCAN_WAIT and SCAN_EJECT. */
static unsigned scan_status(unsigned char *s)
{
    memset(s, 0, 32);
    s[1] = D.scan_error;
    s[2] = 0;                                     /* no double feed, no data loss */
    s[3] = D.state << 4 | (D.hopper ? 0x08 : 0) | (D.midtrack ? 0x02 : 0);
    put32(s + 4, D.items);
    put32(s + 8, D.cards);
    put32(s + 28, D.endorse_dots);
    return 32;
}

static void reset_device(void)
{
    go_idle();
    D.hold = D.card = 0; D.done_valid = 0;
    D.msr_armed = D.msr_data = 0; D.button = 0;
}

static int track_text(int track, uint32_t n, char *s, size_t size)
{
    switch (track) {
    case 0: return snprintf(s, size, "%%B9000%012u^STANDIN/TEST A^2912101%09u?", n, n);
    case 1: return snprintf(s, size, ";9000%012u=2912101%09u?", n, n);
    default: return snprintf(s, size, ";%016u=%09u?", n, n);
    }
}

static int feed(const unsigned char *m, unsigned n)
{
    if (n < 12) return R_INVALID_PARAMETER;
    if (D.state == ST_FEED || D.state == ST_ERROR) return R_INVALID_STATE;
    if (D.state == ST_HOLD) {                     /* the new item runs into the held one */
        if (m[0] != 1 && D.hopper) D.hopper--;
        D.state = ST_ERROR; D.scan_error = 0x0A; D.midtrack = 1;
        return R_OK;
    }
    D.card = m[0] == 1;
    if (!D.card) {
        if (D.hopper == 0) D.hopper = HOPPER_SIZE;    /* empty hopper: the operator reloads it */
        D.hopper--;
    }
    D.hold = m[3] != 0;
    unsigned len = m[10] | m[11] << 8;
    if (m[9] && n >= 12 + len) D.endorse_bmp_dots = dots(m + 12, len);
    D.pending_dots = m[8] ? D.endorse_bmp_dots : 0;
    D.scan_error = 0; D.midtrack = 0;
    D.state = ST_FEED;
    D.done_at = now_ms() + TRANSPORT_MS;
    return R_OK;
}

static int eject(const unsigned char *m, unsigned n)
{
    if (D.state != ST_HOLD) return R_OK;          /* nothing held: nothing to do */
    if (n >= 9) {
        unsigned len = m[7] | m[8] << 8;
        if (m[6] && n >= 9 + len) D.endorse_bmp_dots = dots(m + 9, len);
        if (m[5]) D.endorse_dots += D.endorse_bmp_dots;
    }
    D.state = ST_COMPLETE; D.midtrack = 0;        /* accepted or rejected, the item leaves */
    return R_OK;
}

static int set_config(const unsigned char *m, unsigned n)
{
    if (n < 3) return R_INVALID_PARAMETER;
    switch (m[0] | m[1] << 8) {
    case CFG_DOUBLEFEED: D.df_level = m[2]; break;
    case CFG_FRANK: if (n < 4) return R_INVALID_PARAMETER; D.frank_off = m[2]; D.frank_len = m[3]; break;
    case CFG_MERCHANT: snprintf(D.merchant, sizeof D.merchant, "%.*s", (int)(n - 2), (const char *)m + 2); break;
    case CFG_OWNER: snprintf(D.owner, sizeof D.owner, "%.*s", (int)(n - 2), (const char *)m + 2); break;
    case CFG_TIFFENDIAN: if (n < 4) return R_INVALID_PARAMETER; D.tiff_endian = m[2] | m[3] << 8; break;
    case CFG_MICRFONT: D.micr_font = m[2]; break;
    case CFG_LICENCE: return R_INVALID_STATE;     /* licence writes are always refused */
    default: return R_INVALID_PARAMETER;
    }
    return R_OK;
}

static int get_config(const unsigned char *m, unsigned n, unsigned char *out, unsigned *len)
{
    if (n < 2) return R_INVALID_PARAMETER;
    switch (m[0] | m[1] << 8) {
    case CFG_DOUBLEFEED: out[0] = D.df_factory; out[1] = D.df_level; *len = 2; break;
    case CFG_FRANK: out[0] = D.frank_off; out[1] = D.frank_len; *len = 2; break;
    case CFG_MERCHANT: *len = strlen(D.merchant) + 1; memcpy(out, D.merchant, *len); break;
    case CFG_OWNER: *len = strlen(D.owner) + 1; memcpy(out, D.owner, *len); break;
    case CFG_TIFFENDIAN: put16(out, D.tiff_endian); *len = 2; break;
    case CFG_MICRFONT: out[0] = D.micr_font; *len = 1; break;
    case CFG_LICENCE:
        if (n < 3 || m[2] >= LICENCES) return R_INVALID_PARAMETER;
        out[0] = m[2]; put32(out + 1, D.licence[m[2]]); *len = 5;
        break;
    default: return R_INVALID_PARAMETER;
    }
    return R_OK;
}

/* ---- Exports ---- */

int SIM_StartUp(void)
{
    pthread_mutex_lock(&lock);
    D.started = 1; D.buf_valid = 0;
    tracef("stand-in simulator driver started, agent %08X", VERSION);
    pthread_mutex_unlock(&lock);
    return (int)VERSION;
}

int SIM_ShutDown(void) { D.started = 0; return note(0, "stand-in simulator driver shut down"); }

int SIM_IsAlive(void) { return D.started ? 0 : E_UNINIT; }

int SIM_LoadFraudRcp(unsigned char id) { return note(0, "fraud RCP %u loaded", id); }

int SIM_GetTrace(char *buf, int size)
{
    if (!buf || size <= 0) return E_INVALID_PARAMS;
    pthread_mutex_lock(&lock);
    snprintf(buf, size, "%s", trace);
    trace[0] = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

int SIM_ValidateLicenseCode(unsigned char licenseid, unsigned int code, const char *serial)
{
    /* Always refused: there is no key and no code that passes. */
    return note(E_FAIL, "licence %u code %08X serial %s: refused (this stand-in validates no licence)",
                licenseid, code, serial ? serial : "");
}

int SIM_ExecuteCommand(unsigned char cmd, const unsigned char *msg, unsigned int msgsz,
                       unsigned char *reply, unsigned int *replysz)
{
    unsigned char out[300];
    const unsigned char *src = out;
    unsigned n = 0, i, cap = (reply && replysz) ? *replysz : 0;
    int rc = R_OK, wait = (msg && msgsz) ? msg[0] * 100 : 0;
    if (!msg) msgsz = 0;

    pthread_mutex_lock(&lock);
    if (replysz) *replysz = 0;
    if (!D.started) { rc = E_UNINIT; goto done; }
    advance();
    switch (cmd) {
    case 0x00: reset_device(); break;                                    /* GEN_RESET */
    case 0x01:                                                           /* GEN_ACK_RESET */
        memset(out, 0, 8); put32(out + 1, VERSION); n = 8;               /* [5..6] startup error 0 */
        break;
    case 0x02: {                                                         /* GEN_GET_CAPABILITIES */
        const char *detail = "None";
        for (i = 0; i < sizeof caps / sizeof caps[0]; i++)
            if (msgsz > strlen(caps[i][0]) && !memcmp(msg, caps[i][0], strlen(caps[i][0]) + 1)) detail = caps[i][1];
        n = strlen(detail) + 1; memcpy(out, detail, n);
        break;
    }
    case 0x40: rc = feed(msg, msgsz); break;                             /* SCAN_FEED_ITEM */
    case 0x41:                                                           /* SCAN_WAIT [wait/100, 0] */
        if (D.state == ST_FEED && wait > 0) {
            long long left = D.done_at - now_ms();
            sleep_ms(left < wait ? (left > 0 ? left : 0) : wait);
            advance();
        }
        n = scan_status(out);
        if (D.state == ST_FEED) rc = R_TIMEOUT;                          /* a wait never ends in FEED */
        break;
    case 0x42: go_idle(); break;                                         /* SCAN_CLEAR_ERROR: track cleared */
    case 0x43: rc = eject(msg, msgsz); n = scan_status(out); break;      /* SCAN_EJECT */
    case 0x44: go_idle(); break;                                         /* SCAN_END_SCAN */
    case 0x45: rc = set_config(msg, msgsz); break;                       /* SCAN_SETCONFIGURATION */
    case 0x46: rc = get_config(msg, msgsz, out, &n); break;              /* SCAN_GETCONFIGURATION */
    case 0x47:                                                           /* SCAN_STATUS_INDICATION */
        if (msgsz >= 2) { D.indication[0] = msg[0]; D.indication[1] = msg[1]; }
        D.indications++;
        break;
    case 0x60: D.msr_armed = 1; D.msr_data = 0; break;                   /* MSR_ENABLE */
    case 0x61:                                                           /* MSR_WAIT: an armed swipe arrives */
        if (D.msr_armed) { D.msr_armed = 0; D.msr_data = 1; D.swipes++; }
        out[0] = D.msr_data ? 0x30 : 0x10;
        put32(out + 1, D.swipes); n = 5;
        for (i = 0; D.msr_data && i < 3; i++) {
            n += snprintf((char *)out + n, sizeof out - n, "TRK#%u", i + 1);
            n += track_text(i, D.swipes, (char *)out + n, sizeof out - n);
            out[n++] = '\r';
        }
        break;
    case 0x62: D.msr_armed = D.msr_data = 0; break;                      /* MSR_RESET */
    case 0x80: D.printed += msgsz;                                       /* PRINTER_WRITE: printed at once */
        /* fall through */
    case 0x81: out[0] = 0; out[1] = 1; out[2] = out[3] = 0; n = 4; break; /* PRINTER_WAIT: idle, no error */
    case 0x82: break;                                                    /* PRINTER_RESET */
    case 0xA0:                                                           /* BUTTON_WAIT: pressed during a wait */
        D.button = wait > 0;
        D.presses += D.button;
        out[0] = D.button ? 0x20 : 0x10; n = 1;
        break;
    case 0xA1: D.button = 0; break;                                      /* BUTTON_RESET */
    case 0x20: case 0x21: {                                              /* DIAG_EEPROM_READ / _WRITE */
        unsigned addr = msgsz >= 4 ? (unsigned)(msg[0] | msg[1] << 8) : 0, len = msgsz >= 4 ? (unsigned)(msg[2] | msg[3] << 8) : 0;
        if (msgsz < 4 || addr + len > EEPROM_SIZE || (cmd == 0x21 && msgsz < 4 + len)) { rc = R_INVALID_PARAMETER; break; }
        if (cmd == 0x21) { memcpy(D.eeprom + addr, msg + 4, len); break; }
        memcpy(big, msg, 4); memcpy(big + 4, D.eeprom + addr, len);
        src = big; n = 4 + len;
        break;
    }
    case 0x22:                                                           /* DIAG_FPGA_READ [addr] */
        if (msgsz < 1) { rc = R_INVALID_PARAMETER; break; }
        out[0] = D.fpga[msg[0]]; n = 1;
        break;
    case 0x23: if (msgsz >= 2) D.fpga[msg[0]] = msg[1]; else rc = R_INVALID_PARAMETER; break;
    case 0x24: if (msgsz >= 2) { D.beeper[0] = msg[0]; D.beeper[1] = msg[1]; } break;   /* DIAG_BEEPER */
    case 0x26:                                                           /* DIAG_IMAGE_CCDDUMP: one scan line */
        n = cap < sizeof big ? cap : sizeof big;
        for (i = 0; i < n; i++) big[i] = (unsigned char)(i * 255 / (n ? n : 1)) ^ (msgsz ? msg[0] : 0);
        src = big;
        break;
    case 0x2A: reset_device(); break;                                    /* DIAG_REINITIALIZE */
    case 0x2B: if (msgsz >= 2) { D.vc[0] = msg[0]; D.vc[1] = msg[1]; } break;  /* DIAG_SET_VC */
    case 0x2D: if (D.state != ST_FEED) go_idle(); break;                 /* DIAG_MOVE_DOCUMENT: out of the track */
    case 0x31:                                                           /* DIAG_CLEAN_DRIVE [motor, seconds] */
        if (msgsz >= 2) D.motor_seconds[msg[0] & 1] += msg[1];
        break;
    default: rc = R_UNDEFINED_CMD; break;
    }
    if (rc != R_OK && rc != R_TIMEOUT) n = 0;
    if (n > cap) n = cap;
    if (n) memcpy(reply, src, n);
    if (replysz) *replysz = n;
done:
    tracef("cmd 0x%02X msgsz %u -> %d, reply %u bytes | state %X error %u items %u cards %u hopper %u swipes %u",
           cmd, msgsz, rc, n, D.state, D.scan_error, D.items, D.cards, D.hopper, D.swipes);
    pthread_mutex_unlock(&lock);
    return rc;
}

int SIM_LoadItemBuffers(int imagerid, unsigned char buffers)
{
    pthread_mutex_lock(&lock);
    advance();
    if (D.done_valid) { D.buf_valid = 1; D.buf_card = D.done_card; D.buf_number = D.done_number; }
    int rc = D.done_valid ? 0 : buffers;          /* no item yet: every requested buffer fails */
    tracef("load buffers 0x%02X imager %d -> %d (%s %u)", buffers, imagerid, rc, D.buf_card ? "card" : "item", D.buf_number);
    pthread_mutex_unlock(&lock);
    return rc;
}

int SIM_SetItemBuffer(int imagerid, int bufferid, const void *buffer, int size)
{
    int rc = (size < 0 || (size > 0 && !buffer)) ? E_INVALID_PARAMS : 0;   /* the pointer is not kept */
    return note(rc, "set buffer %d imager %d: %d bytes -> %d", bufferid, imagerid, size, rc);
}

static void fill(unsigned char *bits, unsigned row, unsigned x0, unsigned y0, unsigned w, unsigned h)
{
    for (unsigned y = y0; y < y0 + h; y++)
        for (unsigned x = x0; x < x0 + w; x++) bits[y * row + x / 8] |= 0x80 >> (x % 8);
}

/* A bilevel, uncompressed, little-endian TIFF: frame, surface mark, item number as 16 bars. */
static unsigned build_tiff(unsigned char *t, unsigned w, unsigned h, unsigned dpi, unsigned surface, uint32_t number)
{
    static const uint16_t tag[12] = { 256, 257, 258, 259, 262, 273, 277, 278, 279, 282, 283, 296 };
    static const uint16_t type[12] = { 4, 4, 3, 3, 3, 4, 3, 4, 4, 5, 5, 3 };
    unsigned row = (w + 7) / 8, data = 174, size = data + row * h, i;
    uint32_t value[12] = { w, h, 1, 1, 0, data, 1, h, row * h, 158, 166, 2 };   /* Photometric 0: 1 = black */

    memset(t, 0, size);
    memcpy(t, "II*\0", 4); put32(t + 4, 8); put16(t + 8, 12);
    for (i = 0; i < 12; i++) {
        unsigned char *e = t + 10 + 12 * i;
        put16(e, tag[i]); put16(e + 2, type[i]); put32(e + 4, 1); put32(e + 8, value[i]);
    }
    put32(t + 154, 0);                                                   /* no next IFD */
    put32(t + 158, dpi); put32(t + 162, 1); put32(t + 166, dpi); put32(t + 170, 1);
    unsigned char *bits = t + data;
    fill(bits, row, 0, 0, w, 2); fill(bits, row, 0, h - 2, w, 2);
    fill(bits, row, 0, 0, 2, h); fill(bits, row, w - 2, 0, 2, h);
    fill(bits, row, 8 + surface * 40, 8, 24 + (surface % 2) * 16, 24);  /* which surface */
    unsigned step = (w - 48) / 16;
    for (i = 0; i < 16; i++)                                             /* the number, high bit first */
        fill(bits, row, 24 + i * step, h / 3, (number >> (15 - i)) & 1 ? step - 4 : 2, h - h / 3 - 12);
    return size;
}

int SIM_GetImage(int model, ECX_IMAGEDATA *img, ECX_METADATA *meta)
{
    int rc = 0;
    pthread_mutex_lock(&lock);
    if (!img) rc = E_INVALID_PARAMS;
    else if (!D.buf_valid) rc = E_DATA_NOT_READY;
    else {
        unsigned s = img->Surface % 5, w = D.buf_card ? 344 : 416, h = D.buf_card ? 216 : 176;
        unsigned dpi = (img->Targetdpi >= 100 && img->Targetdpi <= 600) ? img->Targetdpi : 200;
        img->ImageSize = build_tiff(tiff[s], w, h, dpi, s, D.buf_number);
        img->ImageWidth = w; img->ImageHeight = h; img->Image = tiff[s];
        img->IqaResults = 0; img->Jpeg.JpegQuality = 0; img->Jpeg.ConstraintResult = 0;
    }
    tracef("image model %d surface %u -> %d (%s %u)", model, img ? img->Surface : 0, rc, D.buf_card ? "card" : "item", D.buf_number);
    pthread_mutex_unlock(&lock);
    return rc;
}

int SIM_GetCodeline(int model, int font, ECX_MICRDATA *m)
{
    int rc = 0;
    pthread_mutex_lock(&lock);
    if (!m) rc = E_INVALID_PARAMS;
    else if (!D.buf_valid) rc = E_DATA_NOT_READY;
    else {
        uint32_t k = D.buf_number % 1000000;
        memset(m, 0, sizeof *m);
        if (font == 2) {                                                 /* CMC-7 */
            SET(m->RawCodeline, "<%06u<0012345678901>987654321098:", k);
            SET(m->BankNumber, "00123"); SET(m->AccountNumber, "987654321098");
        } else {                                                         /* E-13B, and raw */
            SET(m->RawCodeline, "U%06uU T123456780T 9876543210U", k);
            SET(m->BankNumber, "12345678"); SET(m->TransitNumber, "123456780");
            SET(m->AccountNumber, "9876543210"); SET(m->OnUs, "9876543210");
        }
        SET(m->CheckNumber, "%06u", k); SET(m->SerialNumber, "%06u", k);
        if (font == 0) {                                                 /* raw: the magnetic waveform */
            size_t len = strlen(m->RawCodeline);
            for (unsigned i = 0; i < sizeof wave; i++) {
                int amp = m->RawCodeline[(i / 16) % len] & 0x0F, ph = i % 16;
                wave[i] = (unsigned char)(128 + ((ph < 8 ? ph : 16 - ph) - 4) * amp * 3);
            }
            m->WaveformSize = sizeof wave; m->Waveform = wave;
        }
    }
    tracef("codeline model %d font %d -> %d: %s", model, font, rc, m && !rc ? m->RawCodeline : "");
    pthread_mutex_unlock(&lock);
    return rc;
}

int SIM_GetOcr(int model, ECX_OCR_ZONE *zone)
{
    return note(E_FAIL, "ocr zone %.20s: refused, OCR needs a licence and none validates", zone ? zone->ZoneId : "");
}

int SIM_GetMsrDecode(int track, ECX_MSR_TRACK *t)
{
    int rc = 0;
    pthread_mutex_lock(&lock);
    if (!t || track < 0 || track > 2) rc = E_INVALID_PARAMS;
    else if (!D.msr_data) rc = E_DATA_NOT_READY;
    else {
        int parse = t->Parse;
        uint32_t n = D.swipes;
        memset(t, 0, sizeof *t); t->Parse = parse;
        t->RawDataSize = track_text(track, n, msr_raw[track], sizeof msr_raw[track]);
        t->RawDataPointer = msr_raw[track];
        SET(t->Data, "%s", msr_raw[track]);
        if (parse && track < 2) {                                        /* the fields of tracks 1 and 2 */
            SET(t->PrimaryAccountNumber, "9000%012u", n); SET(t->ExpirationDate, "2912");
            SET(t->ServiceCode, "101"); SET(t->DiscretionaryData, "%09u", n);
        }
        if (parse && track == 0) {
            SET(t->Name, "STANDIN/TEST A"); SET(t->Surname, "STANDIN"); SET(t->FirstName, "TEST"); SET(t->MiddleInitial, "A");
        }
    }
    tracef("msr decode track %d -> %d", track, rc);
    pthread_mutex_unlock(&lock);
    return rc;
}

int SIM_GetEndorseBitmap(const char *text, int bold, ECX_ENDORSE_BMP *bmp)
{
    unsigned n = 0;
    if (!bmp) return note(E_INVALID_PARAMS, "endorse bitmap: no struct");
    pthread_mutex_lock(&lock);
    for (; text && *text && n + 8 <= sizeof endorse_bmp; text++)     /* 8 columns per character */
        for (int c = 0; c < 8; c++) {
            unsigned char col = (c < 6 && *text != ' ') ? (unsigned char)((*text * (c + 1)) | 0x81) : 0;
            endorse_bmp[n++] = bold ? col | col << 1 : col;
        }
    bmp->Bmp = endorse_bmp;                       /* never NULL, even for an empty text */
    bmp->BmpSize = n;
    tracef("endorse bitmap %u bytes, bold %d", n, bold);
    pthread_mutex_unlock(&lock);
    return 0;
}
