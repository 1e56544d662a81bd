/* Stand-in for the native units library `Evnolio.Measure.C.x64.dll` that Evnolio.Measure
 * (src/CMeasure.cs) calls by P/Invoke: cdecl exports, ANSI strings. Built with gcc for this
 * machine (see Makefile); it does real conversions on a small table of units of length, mass
 * and time.
 * Ownership follows src/Evnolio/Measure/Registry.cs: output arrays and the convertUnits string
 * are malloc'd here and released through eraseCompositeUnitData, eraseCompositeDimensionData
 * and eraseString. Error strings live in a per-thread buffer; the caller reads them at once and
 * never frees them. */
#define _GNU_SOURCE
#include <ctype.h>
#include <locale.h>
#include <math.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Same layout as CompositeUnit and CompositeDimension in src/CompositeTypes.cs. */
typedef struct { char **names; int *powers; intptr_t size; } Composite;

enum { NDIM = 3 };
static const char *const dimName[NDIM] = { "length", "mass", "time" };
static const char *const canonName[NDIM] = { "m", "kg", "s" };

/* Factor to the canonical unit as num/den; integers keep e.g. 12 in -> 1 ft exact. */
static const struct { const char *name; int dim; double num, den; } unitTable[] = {
    {"m", 0, 1, 1}, {"meter", 0, 1, 1}, {"meters", 0, 1, 1}, {"metre", 0, 1, 1}, {"metres", 0, 1, 1},
    {"dm", 0, 1, 10}, {"decimeter", 0, 1, 10}, {"decimeters", 0, 1, 10},
    {"cm", 0, 1, 100}, {"centimeter", 0, 1, 100}, {"centimeters", 0, 1, 100},
    {"mm", 0, 1, 1000}, {"millimeter", 0, 1, 1000}, {"millimeters", 0, 1, 1000},
    {"km", 0, 1000, 1}, {"kilometer", 0, 1000, 1}, {"kilometers", 0, 1000, 1},
    {"in", 0, 254, 10000}, {"inch", 0, 254, 10000}, {"inches", 0, 254, 10000},
    {"ft", 0, 3048, 10000}, {"foot", 0, 3048, 10000}, {"feet", 0, 3048, 10000},
    {"yd", 0, 9144, 10000}, {"yard", 0, 9144, 10000}, {"yards", 0, 9144, 10000},
    {"kg", 1, 1, 1}, {"kilogram", 1, 1, 1}, {"kilograms", 1, 1, 1},
    {"g", 1, 1, 1000}, {"gram", 1, 1, 1000}, {"grams", 1, 1, 1000},
    {"lb", 1, 45359237, 100000000}, {"pound", 1, 45359237, 100000000}, {"pounds", 1, 45359237, 100000000},
    {"s", 2, 1, 1}, {"sec", 2, 1, 1}, {"second", 2, 1, 1}, {"seconds", 2, 1, 1},
    {"min", 2, 60, 1}, {"minute", 2, 60, 1}, {"minutes", 2, 60, 1},
    {"h", 2, 3600, 1}, {"hour", 2, 3600, 1}, {"hours", 2, 3600, 1},
};
enum { NUNITS = sizeof unitTable / sizeof unitTable[0] };

typedef struct { int dim[NDIM]; double num, den; } Quantity;   /* dimension vector and factor */
typedef struct { int unused; } Registry;                       /* the table above is static */

static __thread char errBuf[512];
static const char *fail(const char *fmt, ...) {
    va_list a;
    va_start(a, fmt);
    vsnprintf(errBuf, sizeof errBuf, fmt, a);
    va_end(a);
    return errBuf;
}
static void report(char **err, const char *e) { if (err) *err = (char *)e; }

/* ---- composite units: building, parsing, printing ---- */

static void cuAdd(Composite *c, const char *name, size_t len, int p) {
    for (intptr_t i = 0; i < c->size; i++)
        if (strlen(c->names[i]) == len && !memcmp(c->names[i], name, len)) { c->powers[i] += p; return; }
    c->names = realloc(c->names, (c->size + 1) * sizeof *c->names);
    c->powers = realloc(c->powers, (c->size + 1) * sizeof *c->powers);
    c->names[c->size] = strndup(name, len);
    c->powers[c->size++] = p;
}

static void cuFree(Composite *c) {
    if (!c) return;
    for (intptr_t i = 0; c->names && i < c->size; i++) free(c->names[i]);
    free(c->names);
    free(c->powers);
    memset(c, 0, sizeof *c);
}

/* expr := term (('*' | '/' | spaces) term)*, term := name ['^' int] | '1'; '/' applies to the
 * next term only. Equal names are combined and zero powers dropped. Syntax only: names are not
 * looked up. */
static const char *parseExpr(const char *s, Composite *out) {
    memset(out, 0, sizeof *out);
    if (!s) return fail("no unit expression given");
    const char *p = s;
    int sign = 1;
    for (;;) {
        while (isspace((unsigned char)*p)) p++;
        const char *b = p;
        if (*p == '1' && !isalnum((unsigned char)p[1]) && p[1] != '_') p++;
        else if (isalpha((unsigned char)*p) || *p == '_')
            while (isalnum((unsigned char)*p) || *p == '_') p++;
        else goto bad;
        size_t len = p - b;
        long pw = 1;
        while (isspace((unsigned char)*p)) p++;
        if (*p == '^') {
            char *e;
            pw = strtol(++p, &e, 10);
            if (e == p) goto bad;
            for (p = e; isspace((unsigned char)*p); ) p++;
        }
        if (*b != '1') cuAdd(out, b, len, sign * (int)pw);
        if (!*p) break;
        sign = *p == '/' ? -1 : 1;
        if (*p == '*' || *p == '/') p++;
        else if (!isalpha((unsigned char)*p) && *p != '_') goto bad;
    }
    intptr_t j = 0;
    for (intptr_t i = 0; i < out->size; i++) {
        if (out->powers[i]) { out->names[j] = out->names[i]; out->powers[j++] = out->powers[i]; }
        else free(out->names[i]);
    }
    out->size = j;
    return NULL;
bad:
    cuFree(out);
    return fail("cannot parse unit expression \"%s\" at position %d", s, (int)(p - s));
}

/* Writes names^powers as "a*b^-2" ("1" when empty), skipping zero powers. */
static const char *fmtTerms(char *buf, size_t cap, char *const *names, const int *pw, intptr_t n) {
    size_t at = 0;
    buf[0] = 0;
    for (intptr_t i = 0; i < n && at < cap; i++) {
        if (!pw[i]) continue;
        at += snprintf(buf + at, cap - at, pw[i] == 1 ? "%s%s" : "%s%s^%d", at ? "*" : "", names[i], pw[i]);
    }
    return buf[0] ? buf : "1";
}

static const char *resolve(const void *reg, const Composite *cu, Quantity *q) {
    memset(q, 0, sizeof *q);
    q->num = q->den = 1;
    if (!reg) return fail("no registry");
    if (!cu || (cu->size && (!cu->names || !cu->powers))) return fail("no unit given");
    for (intptr_t i = 0; i < cu->size; i++) {
        const char *name = cu->names[i] ? cu->names[i] : "(null)";
        int k = 0, p = cu->powers[i];
        while (k < NUNITS && strcmp(unitTable[k].name, name)) k++;
        if (k == NUNITS) return fail("unknown unit: %s", name);
        q->dim[unitTable[k].dim] += p;
        for (int j = 0; j < abs(p); j++) {
            q->num *= p > 0 ? unitTable[k].num : unitTable[k].den;
            q->den *= p > 0 ? unitTable[k].den : unitTable[k].num;
        }
    }
    return NULL;
}

/* from -> to is value * num / den. */
static const char *ratio(const void *reg, const Composite *from, const Composite *to, double *num, double *den) {
    Quantity a, b;
    const char *e = resolve(reg, from, &a);
    if (!e) e = resolve(reg, to, &b);
    if (e) return e;
    if (memcmp(a.dim, b.dim, sizeof a.dim)) {
        char u1[128], u2[128], d1[128], d2[128];
        return fail("dimensions do not match: %s (%s) vs %s (%s)",
                    fmtTerms(u1, sizeof u1, from->names, from->powers, from->size),
                    fmtTerms(d1, sizeof d1, (char *const *)dimName, a.dim, NDIM),
                    fmtTerms(u2, sizeof u2, to->names, to->powers, to->size),
                    fmtTerms(d2, sizeof d2, (char *const *)dimName, b.dim, NDIM));
    }
    *num = a.num * b.den;
    *den = a.den * b.num;
    return NULL;
}

/* A dimension expression such as "length/time^2", using the unit syntax. */
static const char *parseDims(const char *s, int dim[NDIM], int *composite) {
    Composite cu;
    const char *e = parseExpr(s, &cu);
    if (e) return e;
    memset(dim, 0, NDIM * sizeof *dim);
    *composite = !(cu.size == 1 && cu.powers[0] == 1);
    for (intptr_t i = 0; i < cu.size && !e; i++) {
        int d = 0;
        while (d < NDIM && strcmp(dimName[d], cu.names[i])) d++;
        if (d == NDIM) e = fail("unknown dimension: %s", cu.names[i]);
        else dim[d] += cu.powers[i];
    }
    cuFree(&cu);
    return e;
}

static void fromDims(const int dim[NDIM], const char *const *names, Composite *out) {
    memset(out, 0, sizeof *out);
    for (int d = 0; d < NDIM; d++)
        if (dim[d]) cuAdd(out, names[d], strlen(names[d]), dim[d]);
}

/* ---- a small JSON tree: strings and untouched numbers point into the input text ---- */

typedef struct J {
    char t;                 /* '{' '[' 's'tring 'n'umber 'l'iteral */
    const char *s, *k;      /* raw text (without quotes) and member key */
    size_t len, klen, n;
    char *own;              /* rewritten number text */
    struct J **kid;
} J;

static void jfree(J *j) {
    if (!j) return;
    for (size_t i = 0; i < j->n; i++) jfree(j->kid[i]);
    free(j->kid);
    free(j->own);
    free(j);
}

static void jskip(const char **p) { while (isspace((unsigned char)**p)) (*p)++; }

static int jstr(const char **p, const char **s, size_t *len) {
    const char *q = *p + 1;
    while (*q && *q != '"') q += (*q == '\\' && q[1]) ? 2 : 1;
    if (*q != '"') return 0;
    *s = *p + 1;
    *len = q - *s;
    *p = q + 1;
    return 1;
}

static J *jparse(const char **p, int depth) {
    static const char *const lits[] = { "true", "false", "null" };
    jskip(p);
    J *j = calloc(1, sizeof *j);
    const char *q = *p;
    if (depth > 256) goto bad;
    if (*q == '{' || *q == '[') {
        char close = *q == '{' ? '}' : ']';
        j->t = *q;
        ++*p;
        jskip(p);
        if (**p == close) { ++*p; return j; }
        for (;;) {
            const char *k = NULL;
            size_t kl = 0;
            if (j->t == '{') {
                jskip(p);
                if (**p != '"' || !jstr(p, &k, &kl)) goto bad;
                jskip(p);
                if (**p != ':') goto bad;
                ++*p;
            }
            J *c = jparse(p, depth + 1);
            if (!c) goto bad;
            c->k = k;
            c->klen = kl;
            j->kid = realloc(j->kid, (j->n + 1) * sizeof *j->kid);
            j->kid[j->n++] = c;
            jskip(p);
            if (**p == ',') { ++*p; continue; }
            if (**p == close) { ++*p; return j; }
            goto bad;
        }
    }
    if (*q == '"') {
        j->t = 's';
        if (jstr(p, &j->s, &j->len)) return j;
        goto bad;
    }
    if (*q == '-' || isdigit((unsigned char)*q)) {
        char *e;
        strtod(q, &e);
        j->t = 'n';
        j->s = q;
        j->len = e - q;
        *p = e;
        if (e > q) return j;
        goto bad;
    }
    for (int i = 0; i < 3; i++)
        if (!strncmp(q, lits[i], strlen(lits[i]))) {
            j->t = 'l';
            j->s = q;
            *p += j->len = strlen(lits[i]);
            return j;
        }
bad:
    jfree(j);
    return NULL;
}

typedef struct { char *b; size_t n, cap; } Buf;

static void put(Buf *b, const char *s, size_t n) {
    if (b->n + n + 1 > b->cap) b->b = realloc(b->b, b->cap = 2 * (b->n + n + 1));
    memcpy(b->b + b->n, s, n);
    b->b[b->n += n] = 0;
}

static void jwrite(Buf *b, const J *j) {
    if (j->t == 's') { put(b, "\"", 1); put(b, j->s, j->len); put(b, "\"", 1); return; }
    if (j->t != '{' && j->t != '[') { put(b, j->s, j->len); return; }
    put(b, j->t == '{' ? "{" : "[", 1);
    for (size_t i = 0; i < j->n; i++) {
        if (i) put(b, ",", 1);
        if (j->t == '{') { put(b, "\"", 1); put(b, j->kid[i]->k, j->kid[i]->klen); put(b, "\":", 2); }
        jwrite(b, j->kid[i]);
    }
    put(b, j->t == '{' ? "}" : "]", 1);
}

static J *jget(const J *o, const char *k, size_t kl) {
    for (size_t i = 0; o && o->t == '{' && i < o->n; i++)
        if (o->kid[i]->klen == kl && !memcmp(o->kid[i]->k, k, kl)) return o->kid[i];
    return NULL;
}

/* Multiplies every number by num/den; inside a nested object, skips its own "units" member and
 * the members that member annotates (they carry their own units). */
static void scale(J *j, double num, double den) {
    if (j->t == 'n') {
        double v = strtod(j->s, NULL) * num / den;
        free(j->own);
        j->own = malloc(32);
        strcpy(j->own, "null");
        for (int prec = 15; isfinite(v) && prec <= 17; prec++)   /* shortest of these that round-trips */
            if (snprintf(j->own, 32, "%.*g", prec, v), strtod(j->own, NULL) == v) break;
        j->s = j->own;
        j->len = strlen(j->own);
        return;
    }
    J *u = jget(j, "units", 5);
    for (size_t i = 0; i < j->n; i++)
        if (j->kid[i] != u && !jget(u, j->kid[i]->k, j->kid[i]->klen)) scale(j->kid[i], num, den);
}

typedef struct { int dim[NDIM]; double num, den; const char *s; size_t len; } Target;

static const char *walk(const void *reg, J *j, const Target *t, size_t nt) {
    J *u = jget(j, "units", 5);
    for (size_t i = 0; u && i < u->n; i++) {
        J *x = u->kid[i], *m = jget(j, x->k, x->klen);
        if (x->t != 's' || !m || m == u) continue;
        char *name = strndup(x->s, x->len);
        Composite cu;
        Quantity q;
        const char *e = parseExpr(name, &cu);
        if (!e) e = resolve(reg, &cu, &q);
        cuFree(&cu);
        free(name);
        if (e) return e;
        for (size_t k = 0; k < nt; k++) {
            if (memcmp(q.dim, t[k].dim, sizeof q.dim)) continue;
            if (x->len != t[k].len || memcmp(x->s, t[k].s, x->len)) {
                scale(m, q.num * t[k].den, q.den * t[k].num);
                x->s = t[k].s;
                x->len = t[k].len;
            }
            break;
        }
    }
    for (size_t i = 0; i < j->n; i++) {
        const char *e = walk(reg, j->kid[i], t, nt);
        if (e) return e;
    }
    return NULL;
}

/* ---- exports ---- */

void *newStandardRegistry(void) { return calloc(1, sizeof(Registry)); }
void deleteRegistry(void *reg) { free(reg); }

void *getConverterFor(void *reg, Composite *from, Composite *to, char **err) {
    double num, den, *conv = NULL;
    const char *e = ratio(reg, from, to, &num, &den);
    if (!e) { conv = malloc(2 * sizeof *conv); conv[0] = num; conv[1] = den; }
    report(err, e);
    return conv;
}

void *convertWith(void *conv, double value, double *result, char **err) {
    const double *c = conv;
    if (c) *result = value * c[0] / c[1];
    report(err, c ? NULL : fail("no converter"));
    return NULL;
}

void *deleteConverter(void *conv) { free(conv); return NULL; }

void handles(void *reg, Composite *unit, char **err) {
    Quantity q;
    report(err, resolve(reg, unit, &q));
}

void dimensionsMatch(void *reg, Composite *from, Composite *to, int *value, char **err) {
    Quantity a, b;
    const char *e = resolve(reg, from, &a);
    if (!e) e = resolve(reg, to, &b);
    *value = !e && !memcmp(a.dim, b.dim, sizeof a.dim);
    report(err, e);
}

void toCanonical(void *reg, Composite *unit, Composite *result, char **err) {
    Quantity q;
    const char *e = resolve(reg, unit, &q);
    if (e) memset(result, 0, sizeof *result);
    else fromDims(q.dim, canonName, result);
    report(err, e);
}

void toDimension(void *reg, Composite *unit, Composite *result, char **err) {
    Quantity q;
    const char *e = resolve(reg, unit, &q);
    if (e) memset(result, 0, sizeof *result);
    else fromDims(q.dim, dimName, result);
    report(err, e);
}

/* 1 for a base dimension or an expression of base dimensions; 0 (no error) otherwise. */
void definesDimension(void *reg, const char *dim, int *value, char **err) {
    int d[NDIM], composite;
    *value = reg && !parseDims(dim, d, &composite);
    report(err, NULL);
}

/* 1 unless the expression is a single base dimension to the power 1; unknown names are errors. */
void isCompositeDimension(void *reg, const char *dim, int *value, char **err) {
    int d[NDIM], composite = 0;
    const char *e = reg ? parseDims(dim, d, &composite) : fail("no registry");
    *value = !e && composite;
    report(err, e);
}

void convert(void *reg, Composite *from, Composite *to, double value, double *result, char **err) {
    double num, den;
    const char *e = ratio(reg, from, to, &num, &den);
    if (!e) *result = value * num / den;
    report(err, e);
}

void parseUnits(const char *units, Composite *cu, char **err) {
    report(err, parseExpr(units, cu));
}

/* dimToUnits is a JSON object {"<dimension expression>": "<unit>"}; every member of json named
 * in a sibling "units" object whose unit has one of those dimensions is rewritten into it. */
void convertUnits(const char *json, const char *dimToUnits, void *reg, char **result, char **err) {
    locale_t cloc = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0), old = uselocale(cloc);
    const char *p = dimToUnits && *dimToUnits ? dimToUnits : "{}", *e = reg ? NULL : fail("no registry");
    J *map = NULL, *doc = NULL;
    Target *t = NULL;
    *result = NULL;
    if (!e && (!(map = jparse(&p, 0)) || (jskip(&p), *p) || map->t != '{'))
        e = fail("dimToUnits is not a JSON object: %.200s", dimToUnits ? dimToUnits : "(null)");
    if (!e) t = calloc(map->n + 1, sizeof *t);
    for (size_t i = 0; !e && i < map->n; i++) {
        J *x = map->kid[i];
        if (x->t != 's') { e = fail("dimToUnits: the unit for %.*s is not a string", (int)x->klen, x->k); break; }
        char *dim = strndup(x->k, x->klen), *unit = strndup(x->s, x->len);
        int composite;
        Composite cu;
        Quantity q;
        e = parseDims(dim, t[i].dim, &composite);
        if (!e) e = parseExpr(unit, &cu);
        if (!e) { e = resolve(reg, &cu, &q); cuFree(&cu); }
        if (!e && memcmp(q.dim, t[i].dim, sizeof q.dim)) e = fail("unit %s does not measure %s", unit, dim);
        if (!e) { t[i].num = q.num; t[i].den = q.den; t[i].s = x->s; t[i].len = x->len; }
        free(dim);
        free(unit);
    }
    if (!e && (p = json, !(doc = json ? jparse(&p, 0) : NULL) || (jskip(&p), *p)))
        e = fail("invalid JSON near offset %ld", json ? (long)(p - json) : 0L);
    if (!e) e = walk(reg, doc, t, map->n);
    if (!e) { Buf b = { 0 }; put(&b, "", 0); jwrite(&b, doc); *result = b.b; }
    jfree(doc);
    jfree(map);
    free(t);
    uselocale(old);
    if (cloc) freelocale(cloc);
    report(err, e);
}

void eraseCompositeUnitData(Composite *unit) { cuFree(unit); }
void eraseCompositeDimensionData(Composite *dim) { cuFree(dim); }
void eraseString(char *s) { free(s); }
