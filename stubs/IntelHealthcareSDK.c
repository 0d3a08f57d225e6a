/* Stand-in for the native device library IntelHealthcareSDK.dll (camera, barcode reader, RFID
 * reader and hardware buttons) that 002_IntelHealthcare/Intel.Healthcare.dll calls through
 * [DllImport]. Built as libIntelHealthcareSDK.so beside Intel.Healthcare.dll.
 *
 * It exports the functions the wrapper imports (HC_, BC_, RF_, CA_, BN_) with the status numbers
 * of src/Device/HCStatus.cs, and keeps the state of one simulated device of each kind. What the
 * simulated world holds (which devices exist, their capabilities, barcodes in front of the reader,
 * tags in the field, button presses) is set by the caller through the SIM_ functions at the end.
 * Strings are UTF-16 (uint16_t). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <math.h>
#include <time.h>
#include <pthread.h>

enum { HC_Success = 0, HC_OperationTimedOut = -130, HC_InvalidDeviceState = -140,
       HC_TargetTooSmall = -150, HC_NoMoreItems = -160, HC_InvalidHandle = -170,
       HC_OperationUnsupported = -210, HC_InvalidParameter = -220, HC_DeviceNotFound = -230,
       HC_InvalidOperation = -250, HC_ReservationTimedOut = -260 };
enum { K_BC = 1, K_RF, K_CA, I_BAR, I_TAG, I_IMG };       /* handle kinds */
#define MAXN 64
#define MAXOPT 18
static const char *kname[] = { "", "barcode reader", "RFID reader", "camera" };

typedef struct {            /* one entry of the handle table; the handle is its index */
  int kind, self, owner;          /* owner: device handle an image belongs to */
  int live, token, scanning, previewing;    /* device handles */
  int *items, nitems, cur;  /* device handles: barcodes of the last scan, tags, images */
  char err[200];            /* last failure on this handle */
  uint16_t *text, mod[11]; int type;        /* barcode */
  int tag;                  /* tag: index into tags[] */
  int w, h, green, blue, deleted;           /* image: size and colour computed at capture */
} Obj;

typedef struct {            /* one simulated device per kind */
  uint16_t *name; int owner; /* name NULL: no such device; owner: reserving handle */
  int caps[MAXN], ncaps, scan[MAXN], nscan; /* barcode types or RFID protocols */
  int minlen, maxlen;       /* barcode; maxlen 0 = no limit */
  int preread, rstart, rlen; uint8_t marker[256]; uint32_t nmarker;  /* RFID */
} Dev;

static struct {             /* the camera's capabilities and settings */
  int opt[MAXOPT][4], has[MAXOPT], val[MAXOPT];   /* min, max, default, step */
  int illum, vw, vh, iw, ih, portrait; float vfps;
  int ires[MAXN][2], nires, vres[MAXN][2], nvres; float vrate[MAXN];
} cam;

static struct { uint16_t *data, mod[11]; int type; } bars[MAXN];   /* in front of the reader */
static struct { uint16_t *id; int proto, size, infield; uint8_t *mem; } tags[MAXN];
static struct { int btn, action, key; void *win, *proc, *user; } regs[256];
static int nbars, ntags, nregs;
static Dev dev[4];
static Obj **tab; static int ntab, captab;
static char gerr[200];
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t cv = PTHREAD_COND_INITIALIZER;

typedef int32_t (*HCButtonProc)(int32_t, int32_t, void *, int32_t, void *);
typedef struct { uint32_t completeSize, headerSize, headerVersion, deviceToken, rfu[4]; void *data; } ButtonData;
typedef struct { int32_t min, max, def, step; } OptionRange;
typedef struct { int32_t width, height, bitDepth, type; } ImageProps;

static void lock(void) { pthread_mutex_lock(&mu); }
static int unlock_ret(int st) { pthread_mutex_unlock(&mu); return st; }

static size_t u16len(const uint16_t *s) { size_t n = 0; while (s && s[n]) n++; return n; }
static uint16_t *u16dup(const uint16_t *s) {
  size_t n = u16len(s); uint16_t *d = malloc(2 * (n + 1)); memcpy(d, s ? s : d, 2 * n); d[n] = 0; return d;
}
static char *u16toa(const uint16_t *s, char *out, size_t n) {  /* for messages only */
  size_t i = 0; for (; s && s[i] && i + 1 < n; i++) out[i] = s[i] < 128 ? (char)s[i] : '?';
  out[i] = 0; return out;
}
static void u16cpy(uint16_t *d, const uint16_t *s, size_t max) {
  size_t n = u16len(s); if (n > max) n = max; memcpy(d, s ? s : d, 2 * n); d[n] = 0;
}

/* Records a failure's text for the handle (if any) and for *_GetLastError on unknown handles. */
static int fail(Obj *o, int st, const char *fmt, ...) {
  va_list a; va_start(a, fmt); vsnprintf(gerr, sizeof gerr, fmt, a); va_end(a);
  if (o) strcpy(o->err, gerr);
  return st;
}
static Obj *obj(void *h, int kind) {
  intptr_t i = (intptr_t)h; return (i > 0 && i < ntab && tab[i] && tab[i]->kind == kind) ? tab[i] : NULL;
}
static Obj *newobj(int kind) {
  if (ntab == captab) { captab = captab ? 2 * captab : 256; tab = realloc(tab, captab * sizeof *tab); }
  if (!ntab) tab[ntab++] = NULL;                 /* handle 0 is never given out */
  Obj *o = calloc(1, sizeof *o); o->kind = kind; o->self = ntab; tab[ntab++] = o; return o;
}
static void additem(Obj *o, Obj *it) {
  o->items = realloc(o->items, (o->nitems + 1) * sizeof(int)); o->items[o->nitems++] = it->self;
}
/* A device handle of this kind that is reserved (or came from a button token). */
static Obj *dh(void *h, int kind, int *st) {
  Obj *o = obj(h, kind);
  if (o && (o->live || o->token)) return o;
  *st = fail(o, HC_InvalidHandle, "%p is not a reserved %s handle", h, kname[kind]);
  return NULL;
}
#define ENTER(K) int st = HC_Success; Dev *d = &dev[K]; Obj *o; (void)d; lock(); \
  if (!(o = dh(h, K, &st))) return unlock_ret(st)
#define LEAVE return unlock_ret(st)

/* Size-query protocols: a NULL or too small target gets HC_TargetTooSmall and the size needed. */
static int put_u16(const uint16_t *s, uint16_t *buf, uint32_t *size) {
  uint32_t n = (uint32_t)u16len(s);
  if (!buf || *size < n) { *size = n; return HC_TargetTooSmall; }
  memcpy(buf, s, 2 * n); buf[n] = 0; *size = n; return HC_Success;
}
static int put_ints(const int *src, int n, int32_t *dst, uint32_t *count) {
  if (!dst || *count < (uint32_t)n) { *count = n; return HC_TargetTooSmall; }
  memcpy(dst, src, n * sizeof(int)); *count = n; return HC_Success;
}
static int inlist(const int *l, int n, int v) { while (n--) if (l[n] == v) return 1; return 0; }

static int last_error(void *h, int kind, uint16_t *buf, int32_t *size) {
  uint16_t w[200]; int i; lock();
  Obj *o = obj(h, kind); const char *s = (o && o->err[0]) ? o->err : gerr;
  for (i = 0; s[i]; i++) w[i] = (uint8_t)s[i];
  w[i] = 0; return unlock_ret(put_u16(w, buf, (uint32_t *)size));
}

static int reserve(int kind, const uint16_t *name, void **out, int32_t ms) {
  Dev *d = &dev[kind]; char a[100]; struct timespec ts;
  lock(); *out = NULL;
  if (!d->name || (u16len(name) && (u16len(name) != u16len(d->name) || memcmp(name, d->name, 2 * u16len(name)))))
    return unlock_ret(fail(NULL, HC_DeviceNotFound, "no %s named '%s'", kname[kind], u16toa(name, a, sizeof a)));
  clock_gettime(CLOCK_REALTIME, &ts);
  ts.tv_sec += ms / 1000; ts.tv_nsec += (ms % 1000) * 1000000L;
  if (ts.tv_nsec >= 1000000000L) { ts.tv_sec++; ts.tv_nsec -= 1000000000L; }
  while (d->owner && pthread_cond_timedwait(&cv, &mu, &ts) == 0);
  if (d->owner)
    return unlock_ret(fail(NULL, HC_ReservationTimedOut, "%s is reserved by handle %d", kname[kind], d->owner));
  Obj *o = newobj(kind); o->live = 1; d->owner = o->self; *out = (void *)(intptr_t)d->owner;
  return unlock_ret(HC_Success);
}
static int release(void *h, int kind) {
  int st = HC_Success; lock();
  Obj *o = dh(h, kind, &st);
  if (o && o->live) { o->live = o->scanning = o->previewing = 0; dev[kind].owner = 0; pthread_cond_broadcast(&cv); }
  return unlock_ret(st);
}
/* Blocks (lock held, released while waiting) until ready(o) or the time is up. */
static int wait_for(int (*ready)(Obj *), Obj *o, int32_t ms) {
  struct timespec ts; clock_gettime(CLOCK_REALTIME, &ts);
  ts.tv_sec += ms / 1000; ts.tv_nsec += (ms % 1000) * 1000000L;
  if (ts.tv_nsec >= 1000000000L) { ts.tv_sec++; ts.tv_nsec -= 1000000000L; }
  while (!ready(o)) if (pthread_cond_timedwait(&cv, &mu, &ts)) return ready(o);
  return 1;
}
static int first_next(Obj *o, void **item, int first) {   /* iterates a handle's items */
  if (first) o->cur = 0;
  while (o->cur < o->nitems && tab[o->items[o->cur]]->deleted) o->cur++;
  if (o->cur >= o->nitems) { *item = NULL; return HC_NoMoreItems; }
  *item = (void *)(intptr_t)o->items[o->cur++]; return HC_Success;
}


/* ---- Library ---- */
int32_t HC_GetLibraryVersion(uint32_t *major, uint32_t *minor) { *major = 1; *minor = 0; return HC_Success; }

/* ---- Barcode reader ---- */
static int bar_eligible(int i) {   /* scan types and lengths decide which barcodes a scan reports */
  Dev *d = &dev[K_BC]; int n = (int)u16len(bars[i].data);
  return inlist(d->scan, d->nscan, bars[i].type) && n >= d->minlen && (!d->maxlen || n <= d->maxlen);
}
static int bars_ready(Obj *o) { int i; for (i = 0; i < nbars; i++) if (bar_eligible(i)) return 1; return 0; }
static void decode_bars(Obj *o) {
  int i; for (i = 0; i < nbars; i++) if (bar_eligible(i)) {
    Obj *b = newobj(I_BAR); b->text = u16dup(bars[i].data); b->type = bars[i].type;
    memcpy(b->mod, bars[i].mod, sizeof b->mod); additem(o, b);
  }
}
/* AIM symbology character: the BarcodeType code / 100 counts 'A'..'Z' then 'a'..'z'. */
static char aim(int type) {
  int i = type / 100;
  return (type % 100 || i < 1 || i > 52) ? 0 : (char)(i <= 26 ? 'A' + i - 1 : 'a' + i - 27);
}
static int set_list(Obj *o, Dev *d, const int32_t *l, uint32_t n, int none_ok) {
  uint32_t i;
  if (n > MAXN) return fail(o, HC_InvalidParameter, "too many entries (%u)", n);
  for (i = 0; i < n; i++)
    if (!inlist(d->caps, d->ncaps, l[i]) && !(none_ok && l[i] == 0))
      return fail(o, HC_InvalidParameter, "the %s does not support type %d", kname[o->kind], l[i]);
  if (n) memcpy(d->scan, l, n * sizeof(int));
  d->nscan = n; return HC_Success;
}
static Obj *bar(Obj *o, void *bc, int *st) {
  Obj *b = obj(bc, I_BAR); if (!b) *st = fail(o, HC_InvalidHandle, "%p is not a barcode handle", bc); return b;
}

int32_t BC_Reserve(uint16_t *name, void **h, int32_t ms) { return reserve(K_BC, name, h, ms); }
int32_t BC_Release(void *h) { return release(h, K_BC); }
int32_t BC_GetLastError(void *h, uint16_t *buf, int32_t *size) { return last_error(h, K_BC, buf, size); }
int32_t BC_GetSupportedTypes(void *h, int32_t *l, uint32_t *n) { ENTER(K_BC); st = put_ints(d->caps, d->ncaps, l, n); LEAVE; }
int32_t BC_GetScanTypes(void *h, int32_t *l, uint32_t *n) { ENTER(K_BC); st = put_ints(d->scan, d->nscan, l, n); LEAVE; }
int32_t BC_SetScanTypes(void *h, const int32_t *l, uint32_t n) { ENTER(K_BC); st = set_list(o, d, l, n, 0); LEAVE; }
int32_t BC_SetMinimumLen(void *h, int32_t v) {
  ENTER(K_BC); if (v < 0) st = fail(o, HC_InvalidParameter, "length %d is negative", v); else d->minlen = v; LEAVE;
}
int32_t BC_SetMaximumLen(void *h, int32_t v) {
  ENTER(K_BC); if (v < 0) st = fail(o, HC_InvalidParameter, "length %d is negative", v); else d->maxlen = v; LEAVE;
}
int32_t BC_GetMinimumLen(void *h, int32_t *v) { ENTER(K_BC); *v = d->minlen; LEAVE; }
int32_t BC_GetMaximumLen(void *h, int32_t *v) { ENTER(K_BC); *v = d->maxlen; LEAVE; }
int32_t BC_StartScan(void *h) { ENTER(K_BC); o->scanning = 1; o->nitems = 0; LEAVE; }
int32_t BC_StopScan(void *h) { ENTER(K_BC); o->scanning = 0; LEAVE; }
int32_t BC_WaitForBarcode(void *h, int32_t ms) {
  ENTER(K_BC);
  if (!o->scanning) st = fail(o, HC_InvalidOperation, "no barcode scan was started");
  else if (!wait_for(bars_ready, o, ms)) st = fail(o, HC_OperationTimedOut, "no barcode was read within %d ms", ms);
  else decode_bars(o);
  o->scanning = 0; LEAVE;
}
int32_t BC_FirstBarcode(void *h, void **bc) {
  ENTER(K_BC); *bc = NULL;
  st = o->scanning ? fail(o, HC_InvalidOperation, "a barcode scan is in progress") : first_next(o, bc, 1); LEAVE;
}
int32_t BC_NextBarcode(void *h, void **bc) { ENTER(K_BC); st = first_next(o, bc, 0); LEAVE; }
int32_t BC_GetBarcode(void *h, void *bc, uint16_t *buf, uint32_t *size) {
  ENTER(K_BC); Obj *b = bar(o, bc, &st); if (b) st = put_u16(b->text, buf, size); LEAVE;
}
int32_t BC_GetBarcodeWithSI(void *h, void *bc, uint16_t *buf, uint32_t *size) {
  ENTER(K_BC); Obj *b = bar(o, bc, &st);
  if (b && !aim(b->type)) st = fail(o, HC_OperationUnsupported, "no symbology identifier for type %d", b->type);
  else if (b) {   /* "]" + symbology character + modifier, then the data */
    size_t m = u16len(b->mod), n = u16len(b->text); uint16_t *s = malloc(2 * (n + m + 3));
    s[0] = ']'; s[1] = (uint16_t)aim(b->type); memcpy(s + 2, b->mod, 2 * m);
    memcpy(s + 2 + m, b->text, 2 * n); s[2 + m + n] = 0;
    st = put_u16(s, buf, size); free(s);
  }
  LEAVE;
}
int32_t BC_GetBarcodeType(void *h, void *bc, int32_t *type, uint16_t *mod) {
  ENTER(K_BC); Obj *b = bar(o, bc, &st); if (b) { *type = b->type; u16cpy(mod, b->mod, 10); } LEAVE;
}

/* ---- RFID reader ---- */
static int tag_eligible(int i) {
  Dev *d = &dev[K_RF]; return tags[i].infield && tags[i].proto > 0 && inlist(d->scan, d->nscan, tags[i].proto);
}
static int tags_ready(Obj *o) { int i; for (i = 0; i < ntags; i++) if (tag_eligible(i)) return 1; return 0; }
static void detect_tags(Obj *o) {
  int i; for (i = 0; i < ntags; i++) if (tag_eligible(i)) { Obj *t = newobj(I_TAG); t->tag = i; additem(o, t); }
}
static Obj *tag(Obj *o, void *t, int *st, int infield) {
  char a[100]; Obj *x = obj(t, I_TAG);
  if (!x) { *st = fail(o, HC_InvalidHandle, "%p is not a tag handle", t); return NULL; }
  if (infield && !tags[x->tag].infield) {
    *st = fail(o, HC_NoMoreItems, "tag %s is no longer in the field", u16toa(tags[x->tag].id, a, sizeof a)); return NULL;
  }
  return x;
}

int32_t RF_Reserve(uint16_t *name, void **h, int32_t ms) { return reserve(K_RF, name, h, ms); }
int32_t RF_Release(void *h) { return release(h, K_RF); }
int32_t RF_GetLastError(void *h, uint16_t *buf, int32_t *size) { return last_error(h, K_RF, buf, size); }
int32_t RF_GetSupportedProtocols(void *h, int32_t *l, uint32_t *n) { ENTER(K_RF); st = put_ints(d->caps, d->ncaps, l, n); LEAVE; }
int32_t RF_GetScanProtocols(void *h, int32_t *l, int32_t *n) { ENTER(K_RF); st = put_ints(d->scan, d->nscan, l, (uint32_t *)n); LEAVE; }
int32_t RF_SetScanProtocols(void *h, const int32_t *l, uint32_t n) { ENTER(K_RF); st = set_list(o, d, l, n, 1); LEAVE; }
int32_t RF_SetPreReadMode(void *h, uint8_t m) { ENTER(K_RF); d->preread = m != 0; LEAVE; }
int32_t RF_GetPreReadMode(void *h, uint8_t *m) { ENTER(K_RF); *m = (uint8_t)d->preread; LEAVE; }
int32_t RF_SetEndOfDataMarker(void *h, const uint8_t *p, uint32_t n) {
  ENTER(K_RF);
  if (n > sizeof d->marker || (n && !p)) st = fail(o, HC_InvalidParameter, "invalid end-of-data marker of %u bytes", n);
  else { if (n) memcpy(d->marker, p, n); d->nmarker = n; }
  LEAVE;
}
int32_t RF_GetEndOfDataMarker(void *h, uint8_t *p, uint32_t *n) {
  ENTER(K_RF);
  if (!p || *n < d->nmarker) st = HC_TargetTooSmall; else memcpy(p, d->marker, d->nmarker);
  *n = d->nmarker; LEAVE;
}
int32_t RF_SetDataReadRange(void *h, int32_t first, int32_t len) {
  ENTER(K_RF);
  if (first < 0 || len < 0) st = fail(o, HC_InvalidParameter, "invalid read range %d, %d", first, len);
  else { d->rstart = first; d->rlen = len; }
  LEAVE;
}
int32_t RF_GetDataReadRange(void *h, int32_t *first, int32_t *len) { ENTER(K_RF); *first = d->rstart; *len = d->rlen; LEAVE; }
int32_t RF_StartScan(void *h) { ENTER(K_RF); o->scanning = 1; o->nitems = 0; LEAVE; }
int32_t RF_StopScan(void *h) { ENTER(K_RF); o->scanning = 0; LEAVE; }
int32_t RF_WaitForTag(void *h, int32_t ms) {
  ENTER(K_RF);
  if (!o->scanning) st = fail(o, HC_InvalidOperation, "no RFID scan was started");
  else if (!wait_for(tags_ready, o, ms)) st = fail(o, HC_OperationTimedOut, "no tag was detected within %d ms", ms);
  else detect_tags(o);
  o->scanning = 0; LEAVE;
}
int32_t RF_FirstTag(void *h, void **t) {
  ENTER(K_RF); *t = NULL;
  st = o->scanning ? fail(o, HC_InvalidOperation, "an RFID scan is in progress") : first_next(o, t, 1); LEAVE;
}
int32_t RF_NextTag(void *h, void **t) { ENTER(K_RF); st = first_next(o, t, 0); LEAVE; }
int32_t RF_GetTagId(void *h, void *t, uint16_t *buf, uint32_t *size) {
  ENTER(K_RF); Obj *x = tag(o, t, &st, 0); if (x) st = put_u16(tags[x->tag].id, buf, size); LEAVE;
}
int32_t RF_GetTagProtocol(void *h, void *t, int32_t *p) { ENTER(K_RF); Obj *x = tag(o, t, &st, 0); if (x) *p = tags[x->tag].proto; LEAVE; }
/* The tag memory from the read start, at most the read length (0: to the end), cut at the marker. */
int32_t RF_GetTagData(void *h, void *t, uint8_t *buf, uint32_t *size) {
  ENTER(K_RF); Obj *x = tag(o, t, &st, 1);
  if (x) {
    uint8_t *m = tags[x->tag].mem; int n = tags[x->tag].size, s = d->rstart < n ? d->rstart : n, len = n - s, k;
    if (d->rlen && d->rlen < len) len = d->rlen;
    for (k = 0; d->nmarker && k + (int)d->nmarker <= len; k++)
      if (!memcmp(m + s + k, d->marker, d->nmarker)) { len = k; break; }
    if (len && (!buf || *size < (uint32_t)len)) st = HC_TargetTooSmall; else if (len) memcpy(buf, m + s, len);
    *size = len;
  }
  LEAVE;
}
int32_t RF_WriteTagData(void *h, void *t, const uint8_t *data, int32_t n, int32_t first) {
  ENTER(K_RF); Obj *x = tag(o, t, &st, 1);
  if (x && (n < 0 || first < 0 || (n && !data) || (int64_t)first + n > tags[x->tag].size))
    st = fail(o, HC_InvalidParameter, "cannot write %d bytes at byte %d of a %d-byte tag", n, first, tags[x->tag].size);
  else if (x && n) memcpy(tags[x->tag].mem + first, data, n);
  LEAVE;
}

/* ---- Camera ---- */
static int option(Obj *o, int32_t opt) {
  if (opt > 0 && opt < MAXOPT && cam.has[opt]) return 1;
  fail(o, HC_OperationUnsupported, "camera option %d is not supported", opt); return 0;
}
static void capture(Obj *o) {   /* a frame at the image size, its colours from the settings */
  Obj *im = newobj(I_IMG); int *b = cam.opt[1];
  im->owner = o->self; im->w = cam.iw; im->h = cam.ih; im->green = cam.illum * 255 / 99;
  im->blue = (cam.has[1] && b[1] > b[0]) ? (cam.val[1] - b[0]) * 255 / (b[1] - b[0]) : 128;
  additem(o, im);
}
static Obj *image(Obj *o, void *img, int *st) {
  Obj *x = obj(img, I_IMG);
  if (!x || x->deleted) { *st = fail(o, HC_InvalidHandle, "%p is not a stored image", img); return NULL; }
  return x;
}
static void put32(uint8_t *p, uint32_t v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }
static int put_sizes(int (*r)[2], int n, int32_t *w, int32_t *ht, int32_t *count) {
  int i; if (!w || !ht || *count < n) { *count = n; return HC_TargetTooSmall; }
  for (i = 0; i < n; i++) { w[i] = r[i][0]; ht[i] = r[i][1]; }
  *count = n; return HC_Success;
}
/* Video modes matching a size (w > 0) or a rate (w == 0): their distinct sizes, or their rates. */
static int modes(int w, int ht, float f, int (*sz)[2], float *rates) {
  int i, j, n = 0;
  for (i = 0; i < cam.nvres; i++) {
    if (w ? (cam.vres[i][0] != w || cam.vres[i][1] != ht) : (f >= 0 && fabsf(cam.vrate[i] - f) > 0.01f)) continue;
    if (rates) { rates[n++] = cam.vrate[i]; continue; }
    for (j = 0; j < n && (sz[j][0] != cam.vres[i][0] || sz[j][1] != cam.vres[i][1]); j++);
    if (j == n) { sz[n][0] = cam.vres[i][0]; sz[n++][1] = cam.vres[i][1]; }
  }
  return n;
}

int32_t CA_Reserve(uint16_t *name, void **h, int32_t ms) { return reserve(K_CA, name, h, ms); }
int32_t CA_Release(void *h) { return release(h, K_CA); }
int32_t CA_GetLastError(void *h, uint16_t *buf, int32_t *size) { return last_error(h, K_CA, buf, size); }
int32_t CA_GetSupportedOptions(void *h, int32_t *l, uint32_t *n) {
  int a[MAXOPT], k = 0, i; ENTER(K_CA);
  for (i = 1; i < MAXOPT; i++) if (cam.has[i]) a[k++] = i;
  st = put_ints(a, k, l, n); LEAVE;
}
int32_t CA_GetOptionRange(void *h, int32_t opt, OptionRange *r) {
  ENTER(K_CA); if (option(o, opt)) memcpy(r, cam.opt[opt], sizeof *r); else st = HC_OperationUnsupported; LEAVE;
}
int32_t CA_SetOptionValue(void *h, int32_t opt, int32_t *v) {
  ENTER(K_CA);
  if (!option(o, opt)) st = HC_OperationUnsupported;
  else {
    int *r = cam.opt[opt];
    if (*v < r[0] || *v > r[1] || (r[3] > 0 && (*v - r[0]) % r[3]))
      st = fail(o, HC_InvalidParameter, "value %d is not in %d..%d, step %d", *v, r[0], r[1], r[3]);
    else cam.val[opt] = *v;
  }
  LEAVE;
}
int32_t CA_GetOptionValue(void *h, int32_t opt, int32_t *v) {
  ENTER(K_CA); if (option(o, opt)) *v = cam.val[opt]; else st = HC_OperationUnsupported; LEAVE;
}
int32_t CA_SetIlluminationLevel(void *h, int32_t l) {
  ENTER(K_CA); if (l < 0 || l > 99) st = fail(o, HC_InvalidParameter, "illumination %d is not in 0..99", l); else cam.illum = l; LEAVE;
}
int32_t CA_GetIlluminationLevel(void *h, int32_t *l) { ENTER(K_CA); *l = cam.illum; LEAVE; }
int32_t CA_SetVideoParameters(void *h, int32_t *w, int32_t *ht, float *f) {
  float r[MAXN]; int i, n; ENTER(K_CA);
  n = (*w > 0 && *ht > 0) ? modes(*w, *ht, 0, NULL, r) : 0;
  for (i = 0; i < n && fabsf(r[i] - *f) > 0.01f; i++);
  if (i >= n) st = fail(o, HC_InvalidParameter, "video mode %dx%d at %g fps is not supported", *w, *ht, *f);
  else { cam.vw = *w; cam.vh = *ht; cam.vfps = *f; }
  LEAVE;
}
int32_t CA_GetVideoParameters(void *h, int32_t *w, int32_t *ht, float *f) { ENTER(K_CA); *w = cam.vw; *ht = cam.vh; *f = cam.vfps; LEAVE; }
int32_t CA_SetImageParameters(void *h, int32_t *w, int32_t *ht) {
  int i; ENTER(K_CA);
  for (i = 0; i < cam.nires && (cam.ires[i][0] != *w || cam.ires[i][1] != *ht); i++);
  if (i == cam.nires) st = fail(o, HC_InvalidParameter, "image size %dx%d is not supported", *w, *ht);
  else { cam.iw = *w; cam.ih = *ht; }
  LEAVE;
}
int32_t CA_GetImageParameters(void *h, int32_t *w, int32_t *ht) { ENTER(K_CA); *w = cam.iw; *ht = cam.ih; LEAVE; }
int32_t CA_GetSupportedImageFrameResolutions(void *h, int32_t *w, int32_t *ht, int32_t *n) {
  ENTER(K_CA); st = put_sizes(cam.ires, cam.nires, w, ht, n); LEAVE;
}
int32_t CA_GetSupportedVideoFrameResolutions(void *h, int32_t *w, int32_t *ht, int32_t *n) {
  int sz[MAXN][2]; ENTER(K_CA); st = put_sizes(sz, modes(0, 0, -1, sz, NULL), w, ht, n); LEAVE;
}
int32_t CA_GetSupportedVideoFrameRates(void *h, int32_t w, int32_t ht, float *rates, int32_t *n) {
  float r[MAXN]; int k; ENTER(K_CA); k = (w > 0 && ht > 0) ? modes(w, ht, 0, NULL, r) : 0;
  if (!rates || *n < k) st = HC_TargetTooSmall; else memcpy(rates, r, k * sizeof(float));
  *n = k; LEAVE;
}
int32_t CA_GetSupportedVideoResolutionsForFrameRate(void *h, float f, int32_t *w, int32_t *ht, int32_t *n) {
  int sz[MAXN][2]; ENTER(K_CA); st = put_sizes(sz, modes(0, 0, f, sz, NULL), w, ht, n); LEAVE;
}
int32_t CA_GetPortraitMode(void *h, int32_t *p) {   /* a property of the camera, no reservation needed */
  lock();
  if (!dev[K_CA].name) return unlock_ret(fail(obj(h, K_CA), HC_DeviceNotFound, "no camera is present"));
  *p = cam.portrait; return unlock_ret(HC_Success);
}
int32_t CA_StartPreview(void *h, void **panel) { ENTER(K_CA); o->previewing = 1; LEAVE; }
int32_t CA_StopPreview(void *h) { ENTER(K_CA); o->previewing = 0; LEAVE; }
int32_t CA_CaptureFrame(void *h) {
  ENTER(K_CA);
  if (!o->previewing) st = fail(o, HC_InvalidOperation, "the preview must run to capture a frame");
  else if (!cam.iw) st = fail(o, HC_InvalidDeviceState, "the camera has no image size");
  else capture(o);
  LEAVE;
}
int32_t CA_FirstImage(void *h, void **img) { ENTER(K_CA); st = first_next(o, img, 1); LEAVE; }
int32_t CA_NextImage(void *h, void **img) { ENTER(K_CA); st = first_next(o, img, 0); LEAVE; }
int32_t CA_GetImageProperties(void *h, void *img, ImageProps *p, int32_t size) {
  ENTER(K_CA); Obj *x = image(o, img, &st);
  if (x && size < (int32_t)sizeof *p) st = fail(o, HC_InvalidParameter, "image properties need %d bytes", (int)sizeof *p);
  else if (x) { p->width = x->w; p->height = x->h; p->bitDepth = 24; p->type = 1 /* IT_WindowsBitmap */; }
  LEAVE;
}
int32_t CA_GetImage(void *h, void *img, uint8_t *b, uint32_t *size) {   /* a 24-bit BMP file */
  ENTER(K_CA); Obj *x = image(o, img, &st);
  if (x) {
    uint32_t row = (x->w * 3 + 3) & ~3u, need = 54 + row * x->h; int px, y;
    if (!b || *size < need) st = HC_TargetTooSmall;
    else {
      memset(b, 0, need); b[0] = 'B'; b[1] = 'M'; put32(b + 2, need); put32(b + 10, 54); put32(b + 14, 40);
      put32(b + 18, x->w); put32(b + 22, x->h); b[26] = 1; b[28] = 24; put32(b + 34, need - 54);
      for (y = 0; y < x->h; y++) for (px = 0; px < x->w; px++) {
        uint8_t *q = b + 54 + (x->h - 1 - y) * row + 3 * px;
        q[0] = x->blue; q[1] = x->green; q[2] = px * 255 / (x->w > 1 ? x->w - 1 : 1);
      }
    }
    *size = need;
  }
  LEAVE;
}
int32_t CA_DeleteImage(void *h, void *img) {
  ENTER(K_CA);
  if ((intptr_t)img == -3) {   /* HC_HANDLE_ALL */
    int i, n = 0;
    for (i = 0; i < o->nitems; i++) if (!tab[o->items[i]]->deleted) { tab[o->items[i]]->deleted = 1; n++; }
    if (!n) st = fail(o, HC_NoMoreItems, "no images are stored");
  } else {
    Obj *x = image(o, img, &st);
    if (x && x->owner != o->self) st = fail(o, HC_InvalidHandle, "image %p belongs to another handle", img);
    else if (x) x->deleted = 1;
  }
  LEAVE;
}

/* ---- Buttons: registrations per button (callbacks, key presses); BN_UnregisterAction removes
 * all of them for that button and window. ---- */
static int vkey(const uint16_t *s) {   /* "VK_..." name or a single character */
  static const char *nm[] = { "BACK", "TAB", "RETURN", "SHIFT", "CONTROL", "MENU", "PAUSE", "ESCAPE", "SPACE",
    "PRIOR", "NEXT", "END", "HOME", "LEFT", "UP", "RIGHT", "DOWN", "INSERT", "DELETE" };
  static const uint8_t vk[] = { 8, 9, 13, 16, 17, 18, 19, 27, 32, 33, 34, 35, 36, 37, 38, 39, 40, 45, 46 };
  char a[16], *e; size_t i, n = u16len(s); long f;
  if (n == 1) return (s[0] >= 'a' && s[0] <= 'z') ? s[0] - 32 : s[0];
  if (n < 4 || n >= sizeof a || strncmp(u16toa(s, a, sizeof a), "VK_", 3)) return 0;
  for (i = 0; i < sizeof vk; i++) if (!strcmp(a + 3, nm[i])) return vk[i];
  f = a[3] == 'F' ? strtol(a + 4, &e, 10) : 0;
  return (f >= 1 && f <= 24 && !*e) ? 0x6F + (int)f : 0;
}
static int add_reg(int btn, void **panel, int action, int key, void *proc, void *user) {
  if (btn < 1 || btn > 13 || nregs == 256) return HC_InvalidParameter;
  regs[nregs].btn = btn; regs[nregs].action = action; regs[nregs].key = key;
  regs[nregs].win = panel ? *panel : NULL; regs[nregs].proc = proc; regs[nregs++].user = user;
  return HC_Success;
}
int32_t BN_RegisterAction(int32_t btn, void **panel, int32_t action, HCButtonProc proc, void *user) {
  lock();
  if ((action != 1 && action != 3) || !proc) return unlock_ret(HC_InvalidParameter);
  return unlock_ret(add_reg(btn, panel, action, 0, (void *)proc, user));
}
int32_t BN_RegisterKeyPressAction(int32_t btn, void **panel, const uint16_t *key) {
  int vk = vkey(key); lock();
  return unlock_ret(vk ? add_reg(btn, panel, 4, vk, NULL, NULL) : HC_InvalidParameter);
}
int32_t BN_UnregisterAction(int32_t btn, void **panel) {
  int i, n; lock(); n = nregs;
  for (i = nregs; i-- > 0;)
    if (regs[i].btn == btn && regs[i].win == (panel ? *panel : NULL))
      memmove(regs + i, regs + i + 1, (--nregs - i) * sizeof regs[0]);
  return unlock_ret(nregs < n ? HC_Success : HC_InvalidOperation);
}
int32_t BN_RedeemDeviceToken(uint32_t token, void **h, uint32_t ms) {
  lock(); Obj *o = token < (uint32_t)ntab ? tab[token] : NULL;
  *h = (o && o->token) ? (void *)(intptr_t)token : NULL;
  return unlock_ret(*h ? HC_Success : HC_InvalidParameter);
}

/* ---- The simulated world, set by the caller (tests, example) ---- */
void SIM_Reset(void) {   /* no devices, nothing presented, no registrations; old handles turn invalid */
  int i; lock();
  for (i = 1; i < ntab; i++) if (tab[i]) { free(tab[i]->items); free(tab[i]->text); free(tab[i]); tab[i] = NULL; }
  for (i = 0; i < nbars; i++) free(bars[i].data);
  for (i = 0; i < ntags; i++) { free(tags[i].id); free(tags[i].mem); }
  for (i = 1; i < 4; i++) free(dev[i].name);
  memset(dev, 0, sizeof dev); memset(&cam, 0, sizeof cam);
  nbars = ntags = nregs = 0; gerr[0] = 0; dev[K_RF].preread = 1;
  pthread_cond_broadcast(&cv); pthread_mutex_unlock(&mu);
}
/* kind 1 barcode reader, 2 RFID reader, 3 camera; name NULL removes the device. */
int32_t SIM_SetDevice(int32_t kind, const uint16_t *name) {
  lock(); if (kind < K_BC || kind > K_CA) return unlock_ret(HC_InvalidParameter);
  free(dev[kind].name); dev[kind].name = name ? u16dup(name) : NULL; return unlock_ret(HC_Success);
}
/* Supported barcode types (kind 1) or RFID protocols (kind 2); all of them are scanned for. */
int32_t SIM_SetCapabilities(int32_t kind, const int32_t *codes, int32_t n) {
  lock(); if (kind < K_BC || kind > K_RF || n < 0 || n > MAXN) return unlock_ret(HC_InvalidParameter);
  if (n) { memcpy(dev[kind].caps, codes, n * sizeof(int)); memcpy(dev[kind].scan, codes, n * sizeof(int)); }
  dev[kind].ncaps = dev[kind].nscan = n; return unlock_ret(HC_Success);
}
/* A camera option (CameraOptionEnum code) with its range; step < 1 removes it. */
int32_t SIM_SetCameraOption(int32_t opt, int32_t min, int32_t max, int32_t def, int32_t step) {
  lock(); if (opt < 1 || opt >= MAXOPT) return unlock_ret(HC_InvalidParameter);
  cam.opt[opt][0] = min; cam.opt[opt][1] = max; cam.opt[opt][2] = def; cam.opt[opt][3] = step;
  cam.has[opt] = step > 0; cam.val[opt] = def; return unlock_ret(HC_Success);
}
/* A supported still-image size (video 0) or video mode (video 1, with its rate); the first is the default. */
int32_t SIM_AddResolution(int32_t video, int32_t w, int32_t ht, float fps) {
  int *n = video ? &cam.nvres : &cam.nires; int (*r)[2] = video ? cam.vres : cam.ires;
  lock(); if (*n == MAXN || w < 1 || ht < 1) return unlock_ret(HC_InvalidParameter);
  if (!*n && video) { cam.vw = w; cam.vh = ht; cam.vfps = fps; }
  else if (!*n) { cam.iw = w; cam.ih = ht; }
  if (video) cam.vrate[*n] = fps;
  r[*n][0] = w; r[(*n)++][1] = ht; return unlock_ret(HC_Success);
}
void SIM_SetPortraitMode(int32_t on) { lock(); cam.portrait = on != 0; pthread_mutex_unlock(&mu); }
/* A barcode in front of the reader (BarcodeType code, AIM modifier, "" for "0"); data NULL takes all away. */
int32_t SIM_PresentBarcode(int32_t type, const uint16_t *data, const uint16_t *mod) {
  static const uint16_t zero[] = { '0', 0 }; int i; lock();
  if (!data) { for (i = 0; i < nbars; i++) free(bars[i].data); nbars = 0; return unlock_ret(HC_Success); }
  if (nbars == MAXN) return unlock_ret(HC_InvalidParameter);
  bars[nbars].type = type; bars[nbars].data = u16dup(data); u16cpy(bars[nbars].mod, u16len(mod) ? mod : zero, 10);
  nbars++; pthread_cond_broadcast(&cv); return unlock_ret(HC_Success);
}
/* A tag enters the field (id, RfidProtocol code, its memory); id NULL takes all tags out of the field. */
int32_t SIM_AddTag(const uint16_t *id, int32_t proto, const uint8_t *mem, int32_t size) {
  int i; lock();
  if (!id) { for (i = 0; i < ntags; i++) tags[i].infield = 0; return unlock_ret(HC_Success); }
  if (ntags == MAXN || size < 0) return unlock_ret(HC_InvalidParameter);
  tags[ntags].id = u16dup(id); tags[ntags].proto = proto; tags[ntags].size = size; tags[ntags].infield = 1;
  tags[ntags].mem = calloc(1, size + 1); if (mem && size) memcpy(tags[ntags].mem, mem, size);
  ntags++; pthread_cond_broadcast(&cv); return unlock_ret(HC_Success);
}
/* Presses a hardware button (HCButtonType code). Each registered callback (proc, userData) is
 * called once, on this thread; with a device token when it registered for data: the barcode
 * reader decodes, the RFID reader detects, or the camera captures into a new handle for the token.
 * Returns the virtual-key code of the button's latest key-press mapping, or 0. */
int32_t SIM_PressButton(int32_t btn) {
  struct { void *proc, *user; int data; } call[256]; int n = 0, key = 0, i, j, kind = btn <= 3 ? btn : 0;
  ButtonData bd; memset(&bd, 0, sizeof bd);
  lock();
  for (i = 0; i < nregs; i++) {
    if (regs[i].btn != btn) continue;
    if (regs[i].action == 4) { key = regs[i].key; continue; }
    for (j = 0; j < n && (call[j].proc != regs[i].proc || call[j].user != regs[i].user); j++);
    if (j == n) { call[n].proc = regs[i].proc; call[n].user = regs[i].user; call[n++].data = 0; }
    if (regs[i].action == 1) call[j].data = 1;
  }
  for (j = 0; j < n && !call[j].data; j++);
  if (kind > 0 && j < n && dev[kind].name) {
    Obj *o = newobj(kind); o->token = 1;
    if (kind == K_BC) decode_bars(o); else if (kind == K_RF) detect_tags(o); else if (cam.iw) capture(o);
    bd.completeSize = sizeof bd; bd.headerSize = 32; bd.headerVersion = 1; bd.deviceToken = o->self;
  }
  pthread_mutex_unlock(&mu);
  for (j = 0; j < n; j++) {
    int data = call[j].data && bd.deviceToken;
    ((HCButtonProc)call[j].proc)(btn, 0, data ? &bd : NULL, data ? (int32_t)sizeof bd : 0, call[j].user);
  }
  return key;
}
