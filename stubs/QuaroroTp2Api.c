/*
 * QuaroroTp2Api.c - a stand-in for the TP-2 scanner's native driver (QuaroroTp2Api.dll), so the
 * project can run without the device. It is NOT the vendor driver: it keeps the state a TP-2
 * keeps (status word, item and swipe counters, stored configuration) and answers every call the
 * C# ScannerApi makes from that state. Licences are always refused: a licence read answers
 * UNAVAILABLE (0xD3) and a licence write answers CFG (0xDC); no key and no code ever passes.
 *
 * Build: gcc -shared -fPIC -O2 -Wall -o QuaroroTp2Api.dll stubs/QuaroroTp2Api.c
 * (an ELF shared object with the name Mono looks up; put it beside QUAROROScannerTp2.dll).
 *
 * Timing: WarmedUp comes 500 ms after power-on (the first TP2_StartUp in the process). An item
 * started with CLEARSTATUS [2] completes on the first GETSTATUS at least 150 ms later; a swipe
 * armed with CLEARSTATUS [5] likewise. Device state survives TP2_ShutDown/TP2_StartUp, as a
 * powered device's would; only the driver's "started" flag changes.
 */
#include <pthread.h>
#include <stdarg.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>

/* ---- structures shared with ScannerApi.cs (LP64, C# bool = int32) ---- */
typedef struct {
    uint32_t Surface;            /* 0 front, 1 back */
    int32_t  LittleEndian;
    uint32_t IqaResults, ImageWidth, ImageHeight, ImageSize;
    void    *Image;
} EC_IMAGEDATA;                  /* 32 bytes */

typedef struct {
    int32_t  Enabled;
    uint32_t ReferenceEdge, XOffset, YOffset, XLength, YLength, Orientation, Type;
    void    *Data;
    uint32_t DataSize;
} EC_VIRTUAL_ENDORSEMENT;        /* 48 bytes */

typedef struct {
    char Amount[16], Irn[32], Merchant[32], Micrline[128], Ownercode[32];
    EC_VIRTUAL_ENDORSEMENT VirtualEndorsement;
} EC_METADATA;                   /* 288 bytes */

typedef struct {
    char RawCodeline[128], AccountNumber[128], Amount[128], BankNumber[128], EPC[128],
         SerialNumber[128], CheckNumber[128], TranCode[128], TransitNumber[128], OnUs[128];
} EC_MICRDATA;                   /* 1280 bytes */

typedef struct {
    void   *RawDataPointer;
    int32_t RawDataSize, Parse;
    char Data[128], HashData[128], PrimaryAccountNumber[128], ExpirationDate[128],
         ServiceCode[128], AdditionalData[128], DiscretionaryData[128], Name[128],
         FirstName[128], MiddleInitial[128], Surname[128];
} EC_MSR_TRACK;                  /* 1424 bytes */

typedef struct {
    char    ZoneId[30], RecognitionResult[256];
    uint8_t ConfidenceResults[256];
} EC_OCR_ZONE_RESULTS;           /* 542 bytes */

/* ---- reply codes, commands, status bits, configuration ids ---- */
enum { R_FAIL = 0, R_OK = 0x10, R_UNAVAILABLE = 0xD3, R_CFG = 0xDC, R_RANGE = 0xDD,
       R_UNDEFINED = 0xDF };
enum { C_SETSTATUS = 0x14, C_CLEARSTATUS = 0x15, C_GETSTATUS = 0x22, C_GETCONFIG = 0x40,
       C_SETCONFIG = 0x41, C_ERRORDETAILS = 0x48, C_EJECT = 0x4E, C_COMPCAPS = 0x50,
       C_MSRDATA = 0x59 };
enum {
    ST_DOCSENSOR = 0x08, ST_POWERUP = 0x10, ST_WARMEDUP = 0x80, ST_STANDBY = 0x100,
    ST_MIDTRACK = 0x200, ST_HOLD = 0x800, ST_MICR = 0x1000, ST_IMGCAPTURE = 0x2000,
    ST_IMGPROCESS = 0x8000, ST_RESULTS = 0x3F000, ST_MSR = 0x40000,
    ST_INPROGRESS = 0x01000000, ST_DONE = 0x02000000
};
enum { CFG_FRANK = 0x7D28, CFG_OMNI = 0x9D26, CFG_MERCHANT = 0xFD20, CFG_MICRFONT = 0x5D2A,
       CFG_OWNER = 0xCD23, CFG_ENDIAN = 0x6D29, CFG_CAPTURE = 0x6F09 };

#define WARMUP_MS 500
#define ITEM_MS   150
#define SWIPE_MS  150

/* ---- device state ---- */
typedef struct { uint16_t id; uint8_t len; uint8_t v[253]; } Cfg;

static struct {
    int powered, started;
    uint32_t status, items, swipes;
    long long power_ms, item_ms, swipe_ms;
    int item_pending, swipe_armed, have_item;
    Cfg cfg[24];                 /* stored configuration, by 16-bit id */
    int ncfg;
} dev;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;     /* calls come from several threads */
#define LOCK   pthread_mutex_lock(&lock)
#define UNLOCK pthread_mutex_unlock(&lock)
static char trace_buf[8192];
static size_t trace_len;

static long long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000LL + t.tv_nsec / 1000000;
}

/* Appends to the trace that TP2_GetTrace hands over; a full buffer keeps its first 8 KB. */
static void trace(const char *fmt, ...)
{
    va_list ap;
    int n;
    va_start(ap, fmt);
    n = vsnprintf(trace_buf + trace_len, sizeof trace_buf - trace_len, fmt, ap);
    va_end(ap);
    if (n > 0)
        trace_len = trace_len + n < sizeof trace_buf ? trace_len + n : sizeof trace_buf - 1;
}

/* ---- stored configuration ---- */
static Cfg *cfg_find(uint16_t id)
{
    for (int i = 0; i < dev.ncfg; i++)
        if (dev.cfg[i].id == id)
            return &dev.cfg[i];
    return NULL;
}

/* n <= 253: a command message has at most 255 bytes, two of them the id. */
static int cfg_set(uint16_t id, const void *v, size_t n)
{
    Cfg *c = cfg_find(id);
    if (!c) {
        if (dev.ncfg >= (int)(sizeof dev.cfg / sizeof dev.cfg[0]))
            return 0;
        c = &dev.cfg[dev.ncfg++], c->id = id;
    }
    memcpy(c->v, v, n), c->len = (uint8_t)n;
    return 1;
}

/* An item is held at the decision point when the capture mode has sub-command 00 61 [03]. */
static int hold_mode(void)
{
    Cfg *c = cfg_find(CFG_CAPTURE);
    if (!c || c->v[0] != 0x73)
        return 0;
    for (int i = 1; i + 2 < c->len; i++)
        if (c->v[i] == 0x00 && c->v[i + 1] == 0x61 && c->v[i + 2] == 0x03)
            return 1;
    return 0;
}

static void power_on(void)
{
    memset(&dev, 0, sizeof dev);
    dev.powered = 1, dev.power_ms = now_ms();
    dev.status = ST_POWERUP | ST_DOCSENSOR | ST_STANDBY;
    cfg_set(CFG_FRANK, "\xFF\xFF", 2);
    cfg_set(CFG_MERCHANT, "MERCHANT0001", 13);
    cfg_set(CFG_OWNER, "OWNER01", 8);
    cfg_set(CFG_ENDIAN, "\xA3\xFF", 2);     /* 0xFFA3 = Little */
    cfg_set(CFG_MICRFONT, "\x0E", 1);       /* 14 = E13b */
    cfg_set(CFG_CAPTURE, "\x71", 1);        /* Default */
}

/* Time passes: called on every GETSTATUS. */
static void advance(void)
{
    long long t = now_ms();
    if (t - dev.power_ms >= WARMUP_MS)
        dev.status |= ST_WARMEDUP;
    if (dev.item_pending && t - dev.item_ms >= ITEM_MS) {
        dev.item_pending = 0, dev.have_item = 1, dev.items++;
        dev.status |= ST_DONE | ST_MICR | ST_IMGCAPTURE | ST_IMGPROCESS;
        if (hold_mode())
            dev.status |= ST_MIDTRACK | ST_HOLD;
    }
    if (dev.swipe_armed && t - dev.swipe_ms >= SWIPE_MS)
        dev.swipe_armed = 0, dev.swipes++, dev.status |= ST_MSR;
}

/* ---- generated data: capabilities, MSR tracks ---- */
static const struct { const char *name, *detail; } caps[] = {
    { "Board", "TP2 Main Rev 3" }, { "ColorCap", "Gray" }, { "Duplex", "Yes" },
    { "Hardware", "Rev B" }, { "Franker", "Yes" }, { "GrayDepth", "8-bit" },
    { "Micr", "E13B" }, { "ModelName", "TP-2" }, { "Motor", "Stepper" },
    { "Msr", "3-Track" }, { "Normalizer", "Yes" }, { "Serial", "None" },
    { "SerialNumber", "7020000000042" }, { "Service", "Yes" }, { "Usb", "2.0" },
};

static void card_number(uint32_t swipe, char pan[17])
{
    int sum = 0;
    snprintf(pan, 17, "400012%09u", swipe % 1000000000u);
    for (int i = 14, dbl = 1; i >= 0; i--, dbl = !dbl) {   /* Luhn check digit */
        int d = (pan[i] - '0') * (dbl ? 2 : 1);
        sum += d > 9 ? d - 9 : d;
    }
    pan[15] = (char)('0' + (10 - sum % 10) % 10);
    pan[16] = 0;
}

/* Raw text of track 0..2 for the given swipe, with its start and end sentinels. */
static int track_text(int track, uint32_t swipe, char *out, size_t n)
{
    char pan[17];
    card_number(swipe, pan);
    if (track == 0)
        return snprintf(out, n, "%%B%s^TESTCARD/SWIPE %c^2912101%05u?", pan,
                        'A' + (int)(swipe % 26), swipe % 100000u);
    if (track == 1)
        return snprintf(out, n, ";%s=2912101%05u?", pan, swipe % 100000u);
    return snprintf(out, n, ";01%s=2912%05u?", pan, swipe % 100000u);
}

/* ---- TIFF image: uncompressed bilevel, WhiteIsZero (a set bit is black) ---- */
#define IMG_W    800
#define IMG_H    360
#define ROW      (IMG_W / 8)
#define IMG_HDR  176
#define IMG_SIZE (IMG_HDR + ROW * IMG_H)

static uint8_t image_buf[2][IMG_SIZE];

static void fill(uint8_t *px, int x0, int y0, int x1, int y1)
{
    for (int y = y0 < 0 ? 0 : y0; y < y1 && y < IMG_H; y++)
        for (int x = x0 < 0 ? 0 : x0; x < x1 && x < IMG_W; x++)
            px[y * ROW + x / 8] |= (uint8_t)(0x80 >> (x % 8));
}

/* The item counter as 16 bars, most significant first, a wide bar for a 1: across the top of
 * the front (with check-like lines), stacked at the right of the back (with an endorsement box). */
static void draw(uint8_t *px, int back, uint32_t count)
{
    fill(px, 0, 0, IMG_W, 3), fill(px, 0, IMG_H - 3, IMG_W, IMG_H);        /* border */
    fill(px, 0, 0, 3, IMG_H), fill(px, IMG_W - 3, 0, IMG_W, IMG_H);
    for (int i = 0, x = 40; i < 16; i++) {
        int w = ((count >> (15 - i)) & 1) ? 10 : 4;
        if (back)
            fill(px, IMG_W - 200, 40 + i * 18, IMG_W - 40, 40 + i * 18 + w);
        else
            fill(px, x, 40, x + w, 120), x += w + 8;
    }
    if (!back) {
        fill(px, 40, 200, 500, 202), fill(px, 480, 280, 760, 282);         /* payee, signature */
        fill(px, 560, 160, 760, 162), fill(px, 560, 160, 562, 200);        /* amount box */
        for (int i = 0; i < 36; i++)                                        /* codeline band */
            fill(px, 40 + i * 20, 320, 50 + i * 20, 334);
    } else {
        fill(px, 40, 40, 300, 42), fill(px, 40, 158, 300, 160);             /* endorsement box */
        fill(px, 40, 40, 42, 160), fill(px, 298, 40, 300, 160);
    }
}

/* Stores v in 2 or 4 bytes, little-endian (le) or big-endian. */
static void put(uint8_t *p, uint32_t v, int bytes, int le)
{
    for (int i = 0; i < bytes; i++)
        p[le ? i : bytes - 1 - i] = (uint8_t)(v >> (8 * i));
}

static void build_tiff(uint8_t *b, int back, uint32_t count, int le)
{
    static const uint16_t tag[12] = { 256, 257, 258, 259, 262, 273, 277, 278, 279, 282, 283, 296 };
    static const uint16_t type[12] = { 4, 4, 3, 3, 3, 4, 3, 4, 4, 5, 5, 3 };
    const uint32_t val[12] = { IMG_W, IMG_H, 1, 1, 0, IMG_HDR, 1, IMG_H, ROW * IMG_H, 158, 166, 2 };

    memset(b, 0, IMG_SIZE);
    b[0] = b[1] = le ? 'I' : 'M';
    put(b + 2, 42, 2, le);
    put(b + 4, 8, 4, le);                      /* the one IFD at 8: 12 entries, sorted */
    put(b + 8, 12, 2, le);
    for (int i = 0; i < 12; i++) {
        uint8_t *e = b + 10 + 12 * i;
        put(e, tag[i], 2, le), put(e + 2, type[i], 2, le), put(e + 4, 1, 4, le);
        put(e + 8, val[i], type[i] == 3 ? 2 : 4, le);   /* a SHORT sits left-justified */
    }
    put(b + 154, 0, 4, le);                    /* no next IFD */
    put(b + 158, 200, 4, le), put(b + 162, 1, 4, le);   /* XResolution 200/1 */
    put(b + 166, 200, 4, le), put(b + 170, 1, 4, le);   /* YResolution 200/1 */
    draw(b + IMG_HDR, back, count);
}

/* ---- command handling ---- */
/* The reply of the command being executed: buffer, capacity, and the length handed back, which
 * TP2_ExecuteCommand sets to 0 first so that every refusal leaves it 0. */
static uint8_t *rbuf;
static uint16_t rcap, *rlen;

static int answer(const void *data, size_t n)
{
    if (!rbuf || rcap < n)
        return R_RANGE;
    memcpy(rbuf, data, n), *rlen = (uint16_t)n;
    return R_OK;
}

static int get_status(void)
{
    uint8_t r[21] = { 0x00, 0x05, 0x05 };      /* RCP 05.05.00, low byte first */
    advance();
    put(r + 3, dev.status, 4, 1);
    put(r + 17, dev.items, 4, 1);              /* [9..10] error flags stay 0 */
    return answer(r, sizeof r);
}

static int clear_status(int what)
{
    switch (what) {
    case 1: dev.status &= ~(uint32_t)ST_POWERUP; return R_OK;
    case 2:
        if (!(dev.status & ST_STANDBY) || (dev.status & ST_INPROGRESS))
            return R_UNAVAILABLE;
        dev.status = (dev.status & ~(uint32_t)ST_STANDBY) | ST_INPROGRESS;
        dev.item_pending = 1, dev.item_ms = now_ms();
        return R_OK;
    case 3: dev.status &= ~(uint32_t)ST_RESULTS; return R_OK;
    case 4:
        dev.status = (dev.status & ~(uint32_t)(ST_DONE | ST_INPROGRESS)) | ST_STANDBY;
        return dev.item_pending = 0, R_OK;
    case 5:
        dev.status &= ~(uint32_t)ST_MSR;
        return dev.swipe_armed = 1, dev.swipe_ms = now_ms(), R_OK;
    }
    return R_RANGE;
}

static int set_config(const uint8_t *m, int n)
{
    uint16_t id = (uint16_t)(m[0] | m[1] << 8);
    const uint8_t *v = m + 2;
    int len = n - 2;
    switch (id) {
    case CFG_OMNI: return R_CFG;               /* carries the licences: never accepted */
    case CFG_FRANK: if (len != 2) return R_RANGE; break;
    case CFG_MICRFONT: if (len != 1 || (v[0] != 14 && v[0] != 12)) return R_RANGE; break;
    case CFG_ENDIAN:
        if (len != 2 || v[1] != 0xFF || (v[0] != 0xA3 && v[0] != 0xB3)) return R_RANGE;
        break;
    case CFG_CAPTURE:
        if (v[0] != 0x71 && v[0] != 0x72 && v[0] != 0x73 && v[0] != 0x75) return R_RANGE;
        break;
    case CFG_MERCHANT:
    case CFG_OWNER: {
        uint8_t s[253] = { 0 };                /* keep it ASCII + NUL */
        memcpy(s, v, (size_t)(len > 252 ? 252 : len));
        return cfg_set(id, s, strlen((char *)s) + 1) ? R_OK : R_RANGE;
    }
    }
    return cfg_set(id, v, (size_t)len) ? R_OK : R_RANGE;
}

static int comp_caps(const uint8_t *m, int n)
{
    uint8_t r[64];
    const char *detail = "None";
    if (!memchr(m, 0, (size_t)n))
        return R_RANGE;
    for (size_t i = 0; i < sizeof caps / sizeof caps[0]; i++)
        if (strcmp((const char *)m, caps[i].name) == 0)
            detail = caps[i].detail;
    r[0] = strcmp(detail, "None") ? 3 : 0;     /* bit1 exists, bit0 available */
    strcpy((char *)r + 1, detail);             /* detail + NUL */
    return answer(r, strlen(detail) + 2);
}

static int msr_data(const uint8_t *m, int n)   /* [track bit 1|2|4, 0x11] */
{
    uint8_t r[256];
    int len;
    if (m[0] != 1 && m[0] != 2 && m[0] != 4)
        return R_RANGE;
    len = track_text(m[0] == 1 ? 0 : m[0] == 2 ? 1 : 2, dev.swipes, (char *)r + 3, sizeof r - 3);
    r[0] = m[0], r[1] = n > 1 ? m[1] : 0x11, r[2] = (uint8_t)len;
    return answer(r, (size_t)len + 3);
}

static int execute(uint8_t cmd, const uint8_t *m, int n)
{
    static const uint8_t known[] = { C_SETSTATUS, C_CLEARSTATUS, C_GETSTATUS, C_GETCONFIG,
                                     C_SETCONFIG, C_ERRORDETAILS, C_EJECT, C_COMPCAPS, C_MSRDATA };
    Cfg *c;
    if (!memchr(known, cmd, sizeof known))
        return R_UNDEFINED;
    if (cmd == C_GETSTATUS)
        return get_status();
    if (n < 1 || !m)                           /* every other command carries data */
        return cmd == C_ERRORDETAILS ? answer("\0\0", 2) : R_RANGE;
    switch (cmd) {
    case C_SETSTATUS:                          /* [4] Done: an unfinished item is abandoned */
        if (m[0] != 4)
            return R_RANGE;
        return dev.status |= ST_DONE, dev.item_pending = 0, R_OK;
    case C_CLEARSTATUS:
        return clear_status(m[0]);
    case C_GETCONFIG:                          /* [id lo, id hi (, selector)] */
        if (n >= 2 && (m[0] | m[1] << 8) == CFG_OMNI)
            return R_UNAVAILABLE;              /* it carries the licences */
        c = n < 2 ? NULL : cfg_find((uint16_t)(m[0] | m[1] << 8));
        return c ? answer(c->v, c->len) : R_RANGE;
    case C_SETCONFIG:
        return n < 3 ? R_RANGE : set_config(m, n);
    case C_ERRORDETAILS:                       /* [module] -> [lo, hi]: no error recorded */
        return answer("\0\0", 2);
    case C_EJECT:                              /* [1|2|3|4 (, 0, 161, frank offset, length)] */
        if (m[0] < 1 || m[0] > 4)
            return R_RANGE;
        if (m[0] == 3 && n >= 5 && m[2] == 161)
            cfg_set(CFG_FRANK, m + 3, 2);
        dev.status &= ~(uint32_t)(ST_MIDTRACK | ST_HOLD);
        return R_OK;
    case C_COMPCAPS:
        return comp_caps(m, n);
    case C_MSRDATA:
        return msr_data(m, n);
    }
    return R_UNDEFINED;                        /* not reached */
}

/* ---- exported API ---- */
int TP2_StartUp(void)
{
    LOCK;
    if (!dev.powered)
        power_on();
    dev.started = 1;
    trace("TP2_StartUp: started, status 0x%08X, items %u\n", dev.status, dev.items);
    UNLOCK;
    return 0;
}

void TP2_ShutDown(void)
{
    LOCK;
    dev.started = 0;
    trace("TP2_ShutDown: stopped\n");
    UNLOCK;
}

int TP2_IsAlive(void)
{
    int r;
    LOCK;
    if ((r = dev.started ? 0 : 1))
        trace("TP2_IsAlive: not started\n");
    UNLOCK;
    return r;
}

int TP2_ExecuteCommand(uint8_t cmd, const uint8_t *msg, uint8_t msgsz, uint8_t *reply,
                       uint16_t *replysz)
{
    uint16_t dummy = 0;
    int r;
    LOCK;
    rbuf = reply, rlen = replysz ? replysz : &dummy, rcap = *rlen, *rlen = 0;
    r = dev.started ? execute(cmd, msg, msgsz) : R_FAIL;
    trace("TP2_ExecuteCommand: cmd 0x%02X msgsz %u -> 0x%02X, reply %u bytes, status 0x%08X\n",
          cmd, msgsz, r, *rlen, dev.status);
    UNLOCK;
    return r;
}

/* 0, or a mask of missing buffers: 1 front, 2 back, 4 codeline. */
int TP2_LoadItemBuffers(void)
{
    int r;
    LOCK;
    r = (dev.started && dev.have_item) ? 0 : 7;
    trace("TP2_LoadItemBuffers: item %u -> %d\n", dev.items, r);
    UNLOCK;
    return r;
}

int TP2_LoadOmniZone(const char *zoneid)
{
    int r;
    LOCK;
    r = dev.started ? 0 : -1;
    trace("TP2_LoadOmniZone: %s -> %d\n", zoneid ? zoneid : "(null)", r);
    UNLOCK;
    return r;
}

int TP2_GetImage(EC_IMAGEDATA *img, EC_METADATA *meta)
{
    int r = -1;
    LOCK;
    if (img && dev.started && dev.have_item && img->Surface <= 1) {
        uint8_t *b = image_buf[img->Surface];
        build_tiff(b, (int)img->Surface, dev.items, img->LittleEndian != 0);
        img->ImageWidth = IMG_W, img->ImageHeight = IMG_H, img->ImageSize = IMG_SIZE;
        img->Image = b, img->IqaResults = 0, r = 0;
        if (meta && meta->VirtualEndorsement.Enabled &&
            (!meta->VirtualEndorsement.Data || meta->VirtualEndorsement.DataSize == 0))
            r = -13003;                        /* image given, endorsement not applied */
    }
    trace("TP2_GetImage: surface %u item %u -> %d\n", img ? img->Surface : 0u, dev.items, r);
    UNLOCK;
    return r;
}

int TP2_GetCodeline(int font, EC_MICRDATA *m)
{
    int r = -1;
    LOCK;
    if (m && dev.started && dev.have_item && (font == 1 || font == 2)) {
        uint32_t check = 1000 + dev.items % 9000, amount = (dev.items * 1234u) % 1000000u;
        memset(m, 0, sizeof *m);
        snprintf(m->CheckNumber, sizeof m->CheckNumber, "%u", check);
        snprintf(m->SerialNumber, sizeof m->SerialNumber, "%u", check);
        if (font == 1) {                       /* E13B: T transit, U on-us, $ amount */
            snprintf(m->RawCodeline, sizeof m->RawCodeline,
                     "T123456780T 0012345678U %uU $%010u$", check, amount);
            strcpy(m->TransitNumber, "123456780"), strcpy(m->BankNumber, "12345678");
            strcpy(m->AccountNumber, "0012345678");
            snprintf(m->OnUs, sizeof m->OnUs, "0012345678U%u", check);
            snprintf(m->Amount, sizeof m->Amount, "%010u", amount);
        } else {                               /* CMC-7 */
            snprintf(m->RawCodeline, sizeof m->RawCodeline,
                     "<%07u<012345678901>123456789012:", check);
            strcpy(m->TransitNumber, "012345678901"), strcpy(m->BankNumber, "01234");
            strcpy(m->AccountNumber, "123456789012");
        }
        r = 0;
    }
    trace("TP2_GetCodeline: font %d item %u -> %d\n", font, dev.items, r);
    UNLOCK;
    return r;
}

/* OCR needs a licence and none can be granted: the zone comes back with an empty result. */
int TP2_GetOcr(EC_OCR_ZONE_RESULTS *zone)
{
    int r = -1;
    LOCK;
    if (zone && dev.started) {
        memset(zone->RecognitionResult, 0, sizeof zone->RecognitionResult);
        memset(zone->ConfidenceResults, 0, sizeof zone->ConfidenceResults);
        r = 0;
    }
    trace("TP2_GetOcr -> %d\n", r);
    UNLOCK;
    return r;
}

/* Decodes the last swipe's track (0-2) from the swipe count; RawDataPointer is not read. */
int TP2_GetMsrDecode(int trackid, EC_MSR_TRACK *t)
{
    int r = -1;
    LOCK;
    if (t && dev.started && trackid >= 0 && trackid <= 2) {
        uint32_t s = dev.swipes, h = 2166136261u;
        memset(t->Data, 0, sizeof *t - offsetof(EC_MSR_TRACK, Data));
        track_text(trackid, s, t->Data, sizeof t->Data);
        for (const char *p = t->Data; *p; p++)
            h = (h ^ (uint8_t)*p) * 16777619u;     /* FNV-1a */
        snprintf(t->HashData, sizeof t->HashData, "%08X", h);
        if (t->Parse) {
            card_number(s, t->PrimaryAccountNumber);
            strcpy(t->AdditionalData, trackid < 2 ? "2912101" : "2912");
            if (trackid < 2) {
                strcpy(t->ExpirationDate, "2912"), strcpy(t->ServiceCode, "101");
                snprintf(t->DiscretionaryData, sizeof t->DiscretionaryData, "%05u", s % 100000u);
            }
            if (trackid == 0) {
                snprintf(t->Name, sizeof t->Name, "TESTCARD/SWIPE %c", 'A' + (int)(s % 26));
                strcpy(t->Surname, "TESTCARD"), strcpy(t->FirstName, "SWIPE");
                t->MiddleInitial[0] = (char)('A' + s % 26);
            }
        }
        r = 0;
    }
    trace("TP2_GetMsrDecode: track %d swipe %u -> %d\n", trackid, dev.swipes, r);
    UNLOCK;
    return r;
}

/* Hands over the trace gathered since the last call: at most bufsz-1 bytes plus a NUL. */
int TP2_GetTrace(char *buf, int bufsz)
{
    size_t n;
    if (!buf || bufsz <= 0)
        return -1;
    LOCK;
    n = trace_len < (size_t)bufsz - 1 ? trace_len : (size_t)bufsz - 1;
    memcpy(buf, trace_buf, n), buf[n] = 0, trace_len = 0;
    UNLOCK;
    return (int)n;
}
