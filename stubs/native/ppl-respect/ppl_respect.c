/*
 * Stand-in for the native charge-deconvolution engine "PPL-ReSpect10" that PPL_Interface (CPPL) calls.
 * Written from the callers (026 CPPL/RespectWrapper, 024 ApplyReSpect); a plain, real version of the work:
 * baseline correction (moving minimum, smoothed), peak picking on the corrected profile, peak selection by
 * confidence and significance, charge-state series to zero-charge masses with their contributing peaks, and
 * a plain isotope deisotoping. A handle is an index into a table of sessions (index + 1; 0 means failure).
 * Result codes follow the PPL_Result enum the managed side builds: OK 0, Bad_Parameter 100, No_Memory 200,
 * Model_Failed 300, Fail 400, Bad_Sequence 500.
 */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#if defined(_WIN32)
#define PPL_EXPORT __declspec(dllexport)
#else
#define PPL_EXPORT __attribute__((visibility("default")))
#endif

enum { PPL_OK = 0, PPL_BAD_PARAMETER = 100, PPL_NO_MEMORY = 200, PPL_MODEL_FAILED = 300, PPL_FAIL = 400, PPL_BAD_SEQUENCE = 500 };
enum { REJ_NONE, REJ_50PCT, REJ_68PCT, REJ_95PCT, REJ_99PCT };

typedef struct { float left_width, left_shape, right_width, right_shape, centre, height; } PPL_PEAK_PARMS;
typedef struct { float Position, Intensity, PosErr, IntErr, RelInt, pwr; } PPL_PEAK_ITEM;
typedef struct { float dLo, dHi, Mi; int MACLo, MACHi; float OutLo, OutHi; int Zmin, Zmax; } ELECTROPARAS;
typedef struct { float m, dm, i; short z, nCu; int no; } MASS_PEAK;
typedef struct { float x, y, xerr; int c; } XYZC;
typedef struct { float x, y; int c; } XYC;
typedef struct {
    float C, H, N, O, S, P;
    int Zmin, Zmax, nIso, method, doZcms, negIon, ppm;
    float massErr, bpLo, bpHi;
    int conf;
} PPL_DEISOPARAS;

typedef struct {
    MASS_PEAK mass;
    int n;
    XYZC *peaks;
} MASS_ITEM;

typedef struct {
    int n;
    float *x, *y, *work;
    int baselined;
    PPL_PEAK_PARMS *models;
    int nModels;
    int deconvolved;
    float noise;
    PPL_PEAK_ITEM *peaks;
    int nPeaks;
    PPL_PEAK_ITEM *selected;
    int nSelected;
    int haveSelected;
    MASS_ITEM *masses;
    int nMasses;
    MASS_ITEM *isoMasses;
    int nIsoMasses;
} SESSION;

static SESSION **table = NULL;
static int tableSize = 0;
static pthread_mutex_t tableLock = PTHREAD_MUTEX_INITIALIZER;

static SESSION *lookup(void *handle)
{
    intptr_t h = (intptr_t)handle;
    SESSION *s = NULL;
    pthread_mutex_lock(&tableLock);
    if (h >= 1 && h <= tableSize) s = table[h - 1];
    pthread_mutex_unlock(&tableLock);
    return s;
}

static void free_masses(MASS_ITEM *m, int n)
{
    int i;
    if (!m) return;
    for (i = 0; i < n; i++) free(m[i].peaks);
    free(m);
}

static void free_session(SESSION *s)
{
    if (!s) return;
    free(s->x); free(s->y); free(s->work); free(s->models);
    free(s->peaks); free(s->selected);
    free_masses(s->masses, s->nMasses);
    free_masses(s->isoMasses, s->nIsoMasses);
    free(s);
}

PPL_EXPORT intptr_t CreateInterface(const float *x, const float *y, int count)
{
    SESSION *s;
    int i, slot = -1;
    if (count < 0 || (count > 0 && (!x || !y))) return 0;
    s = (SESSION *)calloc(1, sizeof(SESSION));
    if (!s) return 0;
    s->n = count;
    s->x = (float *)malloc(sizeof(float) * (count > 0 ? count : 1));
    s->y = (float *)malloc(sizeof(float) * (count > 0 ? count : 1));
    s->work = (float *)malloc(sizeof(float) * (count > 0 ? count : 1));
    if (!s->x || !s->y || !s->work) { free_session(s); return 0; }
    if (count > 0) {
        memcpy(s->x, x, sizeof(float) * count);
        memcpy(s->y, y, sizeof(float) * count);
        for (i = 0; i < count; i++) s->work[i] = y[i] > 0 ? y[i] : 0;
    }
    pthread_mutex_lock(&tableLock);
    for (i = 0; i < tableSize; i++) if (!table[i]) { slot = i; break; }
    if (slot < 0) {
        SESSION **grown = (SESSION **)realloc(table, sizeof(SESSION *) * (tableSize + 16));
        if (!grown) { pthread_mutex_unlock(&tableLock); free_session(s); return 0; }
        table = grown;
        for (i = tableSize; i < tableSize + 16; i++) table[i] = NULL;
        slot = tableSize;
        tableSize += 16;
    }
    table[slot] = s;
    pthread_mutex_unlock(&tableLock);
    return slot + 1;
}

PPL_EXPORT void DestroyInterface(void *handle)
{
    intptr_t h = (intptr_t)handle;
    SESSION *s = NULL;
    pthread_mutex_lock(&tableLock);
    if (h >= 1 && h <= tableSize) { s = table[h - 1]; table[h - 1] = NULL; }
    pthread_mutex_unlock(&tableLock);
    free_session(s);
}

static int cmp_float(const void *a, const void *b)
{
    float fa = *(const float *)a, fb = *(const float *)b;
    return fa < fb ? -1 : fa > fb ? 1 : 0;
}

/* Noise: scaled median of the point-to-point steps; a flat trace falls back to a thousandth of its top. */
static float estimate_noise(const float *v, int n)
{
    float *steps, noise, max = 0;
    int i;
    for (i = 0; i < n; i++) if (v[i] > max) max = v[i];
    if (n < 3) return max > 0 ? 1e-3f * max : 1.0f;
    steps = (float *)malloc(sizeof(float) * (n - 1));
    if (!steps) return 1e-3f * max;
    for (i = 1; i < n; i++) steps[i - 1] = fabsf(v[i] - v[i - 1]);
    qsort(steps, n - 1, sizeof(float), cmp_float);
    noise = 1.4826f * steps[(n - 1) / 2] / sqrtf(2.0f);
    free(steps);
    if (noise < 1e-3f * max) noise = 1e-3f * max;
    if (noise <= 0) noise = 1.0f;
    return noise;
}

/*
 * Baseline: moving minimum over the feature width (points; default a twentieth of the spectrum, at least
 * 5 points, at least four peak widths), then a moving mean of it; Fit lifts it by that many noise units.
 */
PPL_EXPORT int PPL_BaseLineCorrect(void *handle, float peakWidth, float featureWidth, float fit, float *corrected)
{
    SESSION *s = lookup(handle);
    float *low, *base;
    int i, j, n, half;
    if (!s) return PPL_BAD_PARAMETER;
    n = s->n;
    if (n < 2) return PPL_BAD_PARAMETER;
    half = featureWidth > 0 ? (int)(featureWidth / 2) : n / 40;
    if (peakWidth > 0 && half < (int)(2 * peakWidth)) half = (int)(2 * peakWidth);
    if (half < 2) half = 2;
    low = (float *)malloc(sizeof(float) * n);
    base = (float *)malloc(sizeof(float) * n);
    if (!low || !base) { free(low); free(base); return PPL_NO_MEMORY; }
    for (i = 0; i < n; i++) {
        float m = s->y[i];
        int a = i - half < 0 ? 0 : i - half, b = i + half >= n ? n - 1 : i + half;
        for (j = a; j <= b; j++) if (s->y[j] < m) m = s->y[j];
        low[i] = m;
    }
    for (i = 0; i < n; i++) {
        double sum = 0;
        int a = i - half < 0 ? 0 : i - half, b = i + half >= n ? n - 1 : i + half;
        for (j = a; j <= b; j++) sum += low[j];
        base[i] = (float)(sum / (b - a + 1));
        if (base[i] > s->y[i]) base[i] = s->y[i];
    }
    for (i = 0; i < n; i++) s->work[i] = s->y[i] - base[i];
    if (fit > 0) {
        float noise = estimate_noise(s->work, n);
        for (i = 0; i < n; i++) s->work[i] -= fit * noise;
    }
    for (i = 0; i < n; i++) {
        if (s->work[i] < 0) s->work[i] = 0;
        if (corrected) corrected[i] = s->work[i];
    }
    free(low);
    free(base);
    s->baselined = 1;
    return PPL_OK;
}

/* Half width at half height, in points, on each side of the apex of v[0..n). */
static int shape_of(const float *v, int n, PPL_PEAK_PARMS *pp)
{
    int i, apex = 0;
    float h, half, lw, rw;
    if (!v || n < 3 || !pp) return PPL_BAD_PARAMETER;
    for (i = 1; i < n; i++) if (v[i] > v[apex]) apex = i;
    h = v[apex];
    if (h <= 0) return PPL_MODEL_FAILED;
    half = h / 2;
    lw = (float)apex;
    for (i = apex; i > 0; i--) if (v[i - 1] <= half) { lw = (apex - i) + (v[i] - half) / (v[i] - v[i - 1]); break; }
    rw = (float)(n - 1 - apex);
    for (i = apex; i < n - 1; i++) if (v[i + 1] <= half) { rw = (i - apex) + (v[i] - half) / (v[i] - v[i + 1]); break; }
    pp->centre = (float)apex;
    if (apex > 0 && apex < n - 1) {
        float d = v[apex - 1] - 2 * v[apex] + v[apex + 1];
        if (d < 0) pp->centre = apex + 0.5f * (v[apex - 1] - v[apex + 1]) / d;
    }
    pp->height = h;
    pp->left_width = lw;
    pp->right_width = rw;
    pp->left_shape = 2.0f;
    pp->right_shape = 2.0f;
    return PPL_OK;
}

PPL_EXPORT int PPL_ModelSinglePeak(void *handle, const float *values, int pointcount, PPL_PEAK_PARMS *pp)
{
    if (!lookup(handle)) return PPL_BAD_PARAMETER;
    return shape_of(values, pointcount, pp);
}

PPL_EXPORT int PPL_ModelPeakCluster(void *handle, const float *fragment, int count, float seed, PPL_PEAK_PARMS *pp)
{
    int r;
    if (!lookup(handle)) return PPL_BAD_PARAMETER;
    r = shape_of(fragment, count, pp);
    if (r == PPL_OK && seed > 0 && (pp->left_width <= 0 || pp->right_width <= 0)) pp->left_width = pp->right_width = seed;
    return r;
}

PPL_EXPORT int PPL_ModelOverlappedPeaks(void *handle, const float *fragment, int count, float widthEst, PPL_PEAK_PARMS *pp)
{
    int r;
    if (!lookup(handle)) return PPL_BAD_PARAMETER;
    r = shape_of(fragment, count, pp);
    /* Overlap widens the measured halves; the estimate caps them. */
    if (r == PPL_OK && widthEst > 0) {
        if (pp->left_width > widthEst) pp->left_width = widthEst;
        if (pp->right_width > widthEst) pp->right_width = widthEst;
    }
    return r;
}

/* Renders a model: each half is height * 2^(-(d/w)^shape), a Gaussian for shape 2; shape 0 gives h/(1+(d/w)^2). */
PPL_EXPORT int PPL_Peakshape(void *handle, const PPL_PEAK_PARMS *pp, float *values, int count)
{
    int i;
    if (!lookup(handle) || !pp || !values || count <= 0) return PPL_BAD_PARAMETER;
    for (i = 0; i < count; i++) {
        float d = i - pp->centre;
        float w = d < 0 ? pp->left_width : pp->right_width;
        float k = d < 0 ? pp->left_shape : pp->right_shape;
        float r = w > 0 ? fabsf(d) / w : (d == 0 ? 0 : 1e9f);
        values[i] = k > 0 ? pp->height * powf(2.0f, -powf(r, k)) : pp->height / (1 + r * r);
    }
    return PPL_OK;
}

PPL_EXPORT int PPL_SupplyModels(void *handle, const PPL_PEAK_PARMS *modelParms, int numberofModels)
{
    SESSION *s = lookup(handle);
    if (!s || !modelParms || numberofModels <= 0) return PPL_BAD_PARAMETER;
    free(s->models);
    s->models = (PPL_PEAK_PARMS *)malloc(sizeof(PPL_PEAK_PARMS) * numberofModels);
    if (!s->models) { s->nModels = 0; return PPL_NO_MEMORY; }
    memcpy(s->models, modelParms, sizeof(PPL_PEAK_PARMS) * numberofModels);
    s->nModels = numberofModels;
    return PPL_OK;
}

/* Full width at half height, in points, of the model nearest to point i (3 points without models). */
static float model_width(const SESSION *s, int i)
{
    int k, best = -1;
    float bd = 0;
    for (k = 0; k < s->nModels; k++) {
        float d = fabsf(s->models[k].centre - i);
        if (best < 0 || d < bd) { best = k; bd = d; }
    }
    if (best < 0) return 3.0f;
    {
        float w = s->models[best].left_width + s->models[best].right_width;
        /* the models carry a full width on each side; use their mean */
        w = 0.5f * w;
        return w > 1.0f ? w : 1.0f;
    }
}

/*
 * Peak picking on the corrected profile: apexes above the noise, nearer apexes within half a model width
 * merged into the larger, position from a parabola through the apex and its neighbours.
 */
PPL_EXPORT int PPL_Deconvolve(void *handle, float fit, int calcPWR, int *PeakCount, float minMZ, float maxMZ)
{
    SESSION *s = lookup(handle);
    int i, n, cap = 64;
    float max = 0;
    if (PeakCount) *PeakCount = 0;
    if (!s || !PeakCount) return PPL_BAD_PARAMETER;
    n = s->n;
    if (n < 3) return PPL_BAD_PARAMETER;
    free(s->peaks);
    s->peaks = (PPL_PEAK_ITEM *)malloc(sizeof(PPL_PEAK_ITEM) * cap);
    s->nPeaks = 0;
    s->haveSelected = 0;
    if (!s->peaks) return PPL_NO_MEMORY;
    s->noise = estimate_noise(s->work, n);
    for (i = 0; i < n; i++) if (s->work[i] > max) max = s->work[i];
    for (i = 1; i < n - 1; i++) {
        float *w = s->work, pos, h, fwhm, dx, snr;
        PPL_PEAK_ITEM item;
        int j, halfw, skip = 0;
        if (!(w[i] > w[i - 1] && w[i] >= w[i + 1]) || w[i] <= s->noise) continue;
        if (minMZ < maxMZ && (s->x[i] < minMZ || s->x[i] > maxMZ)) continue;
        fwhm = model_width(s, i);
        halfw = (int)(fwhm / 2);
        for (j = i - halfw; j <= i + halfw && !skip; j++)
            if (j >= 0 && j < n && j != i && (w[j] > w[i] || (w[j] == w[i] && j < i))) skip = 1;
        if (skip) continue;
        {
            float a = w[i - 1], b = w[i], c = w[i + 1], d = a - 2 * b + c, off = 0;
            if (d < 0) off = 0.5f * (a - c) / d;
            dx = s->x[i + 1] - s->x[i - 1];
            pos = s->x[i] + off * 0.5f * dx;
            h = d < 0 ? b - 0.25f * (a - c) * off : b;
        }
        snr = h / s->noise;
        item.Position = pos;
        item.Intensity = h;
        /* position error: width over 2.355 sqrt(S/N), in m/z */
        item.PosErr = fwhm * 0.5f * dx / (2.355f * sqrtf(snr > 1 ? snr : 1));
        item.IntErr = s->noise;
        item.RelInt = max > 0 ? h / max : 0;
        /* pwr: the chance the peak is real, from its signal-to-noise */
        item.pwr = 1.0f - expf(-0.5f * snr * snr);
        if (s->nPeaks == cap) {
            PPL_PEAK_ITEM *g = (PPL_PEAK_ITEM *)realloc(s->peaks, sizeof(PPL_PEAK_ITEM) * cap * 2);
            if (!g) return PPL_NO_MEMORY;
            s->peaks = g;
            cap *= 2;
        }
        s->peaks[s->nPeaks++] = item;
    }
    (void)fit;
    (void)calcPWR;
    s->deconvolved = 1;
    *PeakCount = s->nPeaks;
    return PPL_OK;
}

PPL_EXPORT int PPL_GetPeaks(void *handle, PPL_PEAK_ITEM *returnedPeakList)
{
    SESSION *s = lookup(handle);
    if (!s || !returnedPeakList) return PPL_BAD_PARAMETER;
    if (!s->deconvolved) return PPL_BAD_SEQUENCE;
    if (s->nPeaks > 0) memcpy(returnedPeakList, s->peaks, sizeof(PPL_PEAK_ITEM) * s->nPeaks);
    return PPL_OK;
}

/* Signal-to-noise a peak needs for each confidence level (one-sided normal quantiles). */
static float snr_for(int level)
{
    switch (level) {
    case REJ_50PCT: return 0.0f;
    case REJ_68PCT: return 0.47f;
    case REJ_95PCT: return 1.645f;
    case REJ_99PCT: return 2.326f;
    default: return -1.0f;
    }
}

PPL_EXPORT int PPL_SelectPeaks(void *handle, PPL_PEAK_ITEM *returnedPeaks, int *returnedPeakCount, int eReject,
                               int relative, float significance, float fPWRLimit)
{
    SESSION *s = lookup(handle);
    int i, capacity, n = 0;
    float need;
    if (!s || !returnedPeaks || !returnedPeakCount) return PPL_BAD_PARAMETER;
    if (!s->deconvolved) return PPL_BAD_SEQUENCE;
    if (eReject < REJ_NONE || eReject > REJ_99PCT) return PPL_BAD_PARAMETER;
    capacity = *returnedPeakCount;
    need = snr_for(eReject);
    free(s->selected);
    s->selected = (PPL_PEAK_ITEM *)malloc(sizeof(PPL_PEAK_ITEM) * (s->nPeaks > 0 ? s->nPeaks : 1));
    if (!s->selected) return PPL_NO_MEMORY;
    for (i = 0; i < s->nPeaks; i++) {
        PPL_PEAK_ITEM *p = &s->peaks[i];
        if (eReject != REJ_NONE && p->Intensity / s->noise < 1.0f + need) continue;
        /* significance: percent of the largest peak when relative, else an absolute intensity */
        if (relative ? 100.0f * p->RelInt < significance : p->Intensity < significance) continue;
        if (fPWRLimit > 0 && p->pwr < fPWRLimit) continue;
        s->selected[n] = *p;
        if (n < capacity) returnedPeaks[n] = *p;
        n++;
    }
    s->nSelected = n;
    s->haveSelected = 1;
    *returnedPeakCount = n < capacity ? n : capacity;
    return PPL_OK;
}

static int find_peak(const PPL_PEAK_ITEM *p, int n, const char *used, float target, float tol)
{
    int i, best = -1;
    float bd = tol;
    for (i = 0; i < n; i++) {
        float d = fabsf(p[i].Position - target);
        if (!used[i] && d <= bd) { bd = d; best = i; }
    }
    return best;
}

static int cmp_xyzc_charge(const void *a, const void *b)
{
    return ((const XYZC *)a)->c - ((const XYZC *)b)->c;
}

/*
 * Charge deconvolution: for every selected peak and charge, the series of peaks at (M/z' + Mi) for the
 * adjacent charges z' is collected while each is found within the tolerance. The longest series (then the
 * most intense) gives a zero-charge mass; its peaks are taken out and the search repeats. A mass needs at
 * least MACLo adjacent charge states (2 if MACLo is less), and lies within OutLo..OutHi.
 */
PPL_EXPORT int PPL_ChargeDeconvolve(void *handle, ELECTROPARAS El, float massTolerance, int ppmTol, int *nFoundMasses)
{
    SESSION *s = lookup(handle);
    const PPL_PEAK_ITEM *pk;
    PPL_PEAK_ITEM *in;
    char *used;
    int n = 0, i, cap = 16, minSeries, zLo, zHi;
    if (nFoundMasses) *nFoundMasses = 0;
    if (!s || !nFoundMasses) return PPL_BAD_PARAMETER;
    if (!s->deconvolved) return PPL_BAD_SEQUENCE;
    zLo = El.Zmin < 1 ? 1 : El.Zmin;
    zHi = El.Zmax < zLo ? zLo : El.Zmax;
    if (El.OutHi > 0 && El.OutLo > El.OutHi) return PPL_BAD_PARAMETER;
    minSeries = El.MACLo < 2 ? 2 : El.MACLo;
    pk = s->haveSelected ? s->selected : s->peaks;
    free_masses(s->masses, s->nMasses);
    s->masses = NULL;
    s->nMasses = 0;
    in = (PPL_PEAK_ITEM *)malloc(sizeof(PPL_PEAK_ITEM) * ((s->haveSelected ? s->nSelected : s->nPeaks) + 1));
    if (!in) return PPL_NO_MEMORY;
    for (i = 0; i < (s->haveSelected ? s->nSelected : s->nPeaks); i++) {
        if (El.dHi > El.dLo && (pk[i].Position < El.dLo || pk[i].Position > El.dHi)) continue;
        in[n++] = pk[i];
    }
    used = (char *)calloc(n + 1, 1);
    s->masses = (MASS_ITEM *)malloc(sizeof(MASS_ITEM) * cap);
    if (!used || !s->masses) { free(in); free(used); return PPL_NO_MEMORY; }

    for (;;) {
        int bestSeed = -1, bestZ = 0, bestCount = 0, z, k;
        float bestI = 0;
        for (i = 0; i < n; i++) {
            if (used[i]) continue;
            for (z = zLo; z <= zHi; z++) {
                float M = (in[i].Position - El.Mi) * z, sumI = in[i].Intensity;
                int count = 1, zz;
                if (M <= 0) continue;
                if (El.OutHi > 0 && (M < El.OutLo || M > El.OutHi)) continue;
                for (zz = z - 1; zz >= zLo; zz--) {
                    float mz = M / zz + El.Mi, tol = ppmTol ? mz * massTolerance * 1e-6f : massTolerance / zz;
                    int j = find_peak(in, n, used, mz, tol + 2 * in[i].PosErr);
                    if (j < 0) break;
                    count++; sumI += in[j].Intensity;
                }
                for (zz = z + 1; zz <= zHi; zz++) {
                    float mz = M / zz + El.Mi, tol = ppmTol ? mz * massTolerance * 1e-6f : massTolerance / zz;
                    int j = find_peak(in, n, used, mz, tol + 2 * in[i].PosErr);
                    if (j < 0) break;
                    count++; sumI += in[j].Intensity;
                }
                if (count > bestCount || (count == bestCount && sumI > bestI)) {
                    bestCount = count; bestI = sumI; bestSeed = i; bestZ = z;
                }
            }
        }
        if (bestSeed < 0 || bestCount < minSeries) break;
        {
            MASS_ITEM item;
            float M = (in[bestSeed].Position - El.Mi) * bestZ;
            double sw = 0, sm = 0, sm2 = 0, top = -1;
            int zz, dir;
            memset(&item, 0, sizeof(item));
            item.peaks = (XYZC *)malloc(sizeof(XYZC) * bestCount);
            if (!item.peaks) break;
            item.peaks[item.n].x = in[bestSeed].Position;
            item.peaks[item.n].y = in[bestSeed].Intensity;
            item.peaks[item.n].xerr = in[bestSeed].PosErr;
            item.peaks[item.n].c = bestZ;
            item.n++;
            used[bestSeed] = 1;
            for (dir = -1; dir <= 1; dir += 2) {
                for (zz = bestZ + dir; zz >= zLo && zz <= zHi && item.n < bestCount; zz += dir) {
                    float mz = M / zz + El.Mi, tol = ppmTol ? mz * massTolerance * 1e-6f : massTolerance / zz;
                    int j = find_peak(in, n, used, mz, tol + 2 * in[bestSeed].PosErr);
                    if (j < 0) break;
                    used[j] = 1;
                    item.peaks[item.n].x = in[j].Position;
                    item.peaks[item.n].y = in[j].Intensity;
                    item.peaks[item.n].xerr = fabsf(in[j].Position - mz) > in[j].PosErr ? fabsf(in[j].Position - mz) : in[j].PosErr;
                    item.peaks[item.n].c = zz;
                    item.n++;
                }
            }
            qsort(item.peaks, item.n, sizeof(XYZC), cmp_xyzc_charge);
            for (k = 0; k < item.n; k++) {
                double m = ((double)item.peaks[k].x - El.Mi) * item.peaks[k].c, w = item.peaks[k].y;
                sw += w; sm += w * m; sm2 += w * m * m;
                if (w > top) { top = w; item.mass.z = (short)item.peaks[k].c; }
            }
            item.mass.m = (float)(sm / sw);
            {
                double var = sm2 / sw - (sm / sw) * (sm / sw);
                item.mass.dm = (float)(var > 0 ? sqrt(var) : 0);
                if (item.mass.dm <= 0) item.mass.dm = item.peaks[0].xerr * item.peaks[0].c;
            }
            item.mass.i = (float)sw;
            item.mass.nCu = (short)item.n;
            item.mass.no = s->nMasses;
            if (s->nMasses == cap) {
                MASS_ITEM *g = (MASS_ITEM *)realloc(s->masses, sizeof(MASS_ITEM) * cap * 2);
                if (!g) { free(item.peaks); break; }
                s->masses = g;
                cap *= 2;
            }
            s->masses[s->nMasses++] = item;
        }
    }
    free(in);
    free(used);
    *nFoundMasses = s->nMasses;
    return PPL_OK;
}

static int copy_masses(const MASS_ITEM *m, int n, MASS_PEAK *out)
{
    int i;
    for (i = 0; i < n; i++) out[i] = m[i].mass;
    return PPL_OK;
}

PPL_EXPORT int PPL_GetZeroChargeMasses(void *handle, MASS_PEAK *returnedPeaks)
{
    SESSION *s = lookup(handle);
    if (!s || !returnedPeaks) return PPL_BAD_PARAMETER;
    return copy_masses(s->masses, s->nMasses, returnedPeaks);
}

PPL_EXPORT int PPL_GetContributingCount(void *handle, int Index, int *Count)
{
    SESSION *s = lookup(handle);
    if (!s || !Count || Index < 0 || Index >= s->nMasses) return PPL_BAD_PARAMETER;
    *Count = s->masses[Index].n;
    return PPL_OK;
}

PPL_EXPORT int PPL_GetContributingPeaks(void *handle, int Index, XYZC *xyzc)
{
    SESSION *s = lookup(handle);
    if (!s || !xyzc || Index < 0 || Index >= s->nMasses) return PPL_BAD_PARAMETER;
    memcpy(xyzc, s->masses[Index].peaks, sizeof(XYZC) * s->masses[Index].n);
    return PPL_OK;
}

/*
 * Plain isotope deisotoping of the picked peaks: from the most intense down, the charge with the longest
 * run of peaks 1.00235/z apart wins (at least two peaks); the lowest peak of the run is taken as the
 * monoisotopic one. The masses carry the proton (or, for negative ions, lack it) removed.
 */
PPL_EXPORT int PPL_DeIsotope(void *handle, PPL_DEISOPARAS p, int *nFoundMasses)
{
    SESSION *s = lookup(handle);
    const PPL_PEAK_ITEM *pk;
    char *used;
    int *order, n, i, j, cap = 16, zLo, zHi;
    const float proton = 1.00727646f, step = 1.00235f;
    if (nFoundMasses) *nFoundMasses = 0;
    if (!s || !nFoundMasses) return PPL_BAD_PARAMETER;
    if (!s->deconvolved) return PPL_BAD_SEQUENCE;
    pk = s->haveSelected ? s->selected : s->peaks;
    n = s->haveSelected ? s->nSelected : s->nPeaks;
    zLo = p.Zmin < 1 ? 1 : p.Zmin;
    zHi = p.Zmax < zLo ? zLo : p.Zmax;
    free_masses(s->isoMasses, s->nIsoMasses);
    s->isoMasses = (MASS_ITEM *)malloc(sizeof(MASS_ITEM) * cap);
    s->nIsoMasses = 0;
    used = (char *)calloc(n + 1, 1);
    order = (int *)malloc(sizeof(int) * (n + 1));
    if (!s->isoMasses || !used || !order) { free(used); free(order); return PPL_NO_MEMORY; }
    for (i = 0; i < n; i++) order[i] = i;
    for (i = 1; i < n; i++) {
        int v = order[i];
        for (j = i - 1; j >= 0 && pk[order[j]].Intensity < pk[v].Intensity; j--) order[j + 1] = order[j];
        order[j + 1] = v;
    }
    for (i = 0; i < n; i++) {
        int seed = order[i], z, bestZ = 0, bestLen = 1, lowest = seed, k;
        if (used[seed]) continue;
        if (p.bpHi > p.bpLo && (pk[seed].Position < p.bpLo || pk[seed].Position > p.bpHi)) continue;
        for (z = zLo; z <= zHi; z++) {
            int len = 1, low = seed, cur = seed, dir;
            for (dir = -1; dir <= 1; dir += 2) {
                cur = seed;
                for (k = 1; p.nIso <= 0 || k < p.nIso; k++) {
                    float target = pk[seed].Position + dir * k * step / z;
                    float tol = p.ppm ? target * p.massErr * 1e-6f : p.massErr;
                    int found = find_peak(pk, n, used, target, tol > 0 ? tol : 0.01f);
                    if (found < 0) break;
                    len++;
                    cur = found;
                }
                if (dir < 0) low = cur;
            }
            if (len > bestLen) { bestLen = len; bestZ = z; lowest = low; }
        }
        if (bestZ == 0) continue;
        {
            MASS_ITEM item;
            int dir;
            memset(&item, 0, sizeof(item));
            item.peaks = (XYZC *)malloc(sizeof(XYZC) * bestLen);
            if (!item.peaks) break;
            for (dir = -1; dir <= 1; dir += 2) {
                for (k = dir < 0 ? 0 : 1; item.n < bestLen; k++) {
                    float target = pk[seed].Position + dir * k * step / bestZ;
                    float tol = p.ppm ? target * p.massErr * 1e-6f : p.massErr;
                    int found = k == 0 ? seed : find_peak(pk, n, used, target, tol > 0 ? tol : 0.01f);
                    if (found < 0) break;
                    used[found] = 1;
                    item.peaks[item.n].x = pk[found].Position;
                    item.peaks[item.n].y = pk[found].Intensity;
                    item.peaks[item.n].xerr = pk[found].PosErr;
                    item.peaks[item.n].c = bestZ;
                    item.mass.i += pk[found].Intensity;
                    item.n++;
                }
            }
            item.mass.m = p.negIon ? (pk[lowest].Position + proton) * bestZ : (pk[lowest].Position - proton) * bestZ;
            item.mass.dm = pk[lowest].PosErr * bestZ;
            item.mass.z = (short)bestZ;
            item.mass.nCu = (short)item.n;
            item.mass.no = s->nIsoMasses;
            if (s->nIsoMasses == cap) {
                MASS_ITEM *g = (MASS_ITEM *)realloc(s->isoMasses, sizeof(MASS_ITEM) * cap * 2);
                if (!g) { free(item.peaks); break; }
                s->isoMasses = g;
                cap *= 2;
            }
            s->isoMasses[s->nIsoMasses++] = item;
        }
    }
    free(used);
    free(order);
    *nFoundMasses = s->nIsoMasses;
    return PPL_OK;
}

PPL_EXPORT int PPL_GetMasses(void *handle, MASS_PEAK *returnedPeaks)
{
    SESSION *s = lookup(handle);
    if (!s || !returnedPeaks) return PPL_BAD_PARAMETER;
    return copy_masses(s->isoMasses, s->nIsoMasses, returnedPeaks);
}

PPL_EXPORT int PPL_GetEvidenceCount(void *handle, int Index, int *Count)
{
    SESSION *s = lookup(handle);
    if (!s || !Count || Index < 0 || Index >= s->nIsoMasses) return PPL_BAD_PARAMETER;
    *Count = s->isoMasses[Index].n;
    return PPL_OK;
}

PPL_EXPORT int PPL_GetEvidencePeaks(void *handle, int Index, XYC *xyc)
{
    SESSION *s = lookup(handle);
    int i;
    if (!s || !xyc || Index < 0 || Index >= s->nIsoMasses) return PPL_BAD_PARAMETER;
    for (i = 0; i < s->isoMasses[Index].n; i++) {
        xyc[i].x = s->isoMasses[Index].peaks[i].x;
        xyc[i].y = s->isoMasses[Index].peaks[i].y;
        xyc[i].c = s->isoMasses[Index].peaks[i].c;
    }
    return PPL_OK;
}
