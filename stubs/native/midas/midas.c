/*
 * Stand-in for the native THRASH library "libmidas" that 041's ThrashDirectAim calls. Written from that
 * caller; a plain, real THRASH-like deisotoping of a profile spectrum:
 *  - points are sorted by m/z (the caller may pass them high to low) and the sampled noise (level and
 *    baseline) is interpolated at each m/z;
 *  - peaks are the local maxima of the profile, placed by a parabola through the apex and its neighbours,
 *    kept when their signal over noise reaches the cutoff and they lie between lowMz and highMz;
 *  - from the most intense peak down, each unused peak is tried as a member of an isotopic envelope at
 *    every charge up to maxCharge: the averagine isotope envelope of that mass is placed on it (trying the
 *    neighbouring isotope numbers as well) and compared with the peaks found at the expected m/z values;
 *    the charge whose envelope matches best, with no peaks half-way between its isotopes, is taken when
 *    the match (cosine) reaches minRl; its peaks are then used up;
 *  - the peak list is written as one line per mass, tab separated: m/z of the envelope's tallest peak,
 *    charge, monoisotopic mass, fit, abundance (sum of the envelope's peak heights), sorted by mass.
 * The return value is the number of masses written, or -1 when the arguments or the output file fail.
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#if defined(_WIN32)
#define MIDAS_EXPORT __declspec(dllexport)
#else
#define MIDAS_EXPORT __attribute__((visibility("default")))
#endif

#define PROTON 1.007276466
#define ISOTOPE_SPACING 1.00235      /* average isotope spacing of peptides, Da */
#define AVERAGINE_MASS 111.1254      /* averagine residue: C4.9384 H7.7583 N1.3577 O1.4773 S0.0417 */
#define MAX_ISOTOPES 64

typedef void (*progress_callback)(int32_t done, int32_t total);

typedef struct { double mz, y; } point;
typedef struct { double mz, height; int used; } peak;
typedef struct { double mz; int charge; double mass, fit, abundance; } result;

static int by_mz(const void *a, const void *b)
{
    double d = ((const point *)a)->mz - ((const point *)b)->mz;
    return d < 0 ? -1 : d > 0 ? 1 : 0;
}

static int by_height_desc(const void *a, const void *b)
{
    double d = ((const peak *)b)->height - ((const peak *)a)->height;
    return d < 0 ? -1 : d > 0 ? 1 : 0;
}

static int by_mass(const void *a, const void *b)
{
    double d = ((const result *)a)->mass - ((const result *)b)->mass;
    return d < 0 ? -1 : d > 0 ? 1 : 0;
}

/* Linear interpolation in sorted (x, y) samples, held at the ends. */
static double interpolate(const point *s, int n, double x)
{
    if (n == 0) return 0;
    if (x <= s[0].mz) return s[0].y;
    if (x >= s[n - 1].mz) return s[n - 1].y;
    int lo = 0, hi = n - 1;
    while (hi - lo > 1) {
        int mid = (lo + hi) / 2;
        if (s[mid].mz <= x) lo = mid; else hi = mid;
    }
    double t = (x - s[lo].mz) / (s[hi].mz - s[lo].mz);
    return s[lo].y + t * (s[hi].y - s[lo].y);
}

/* p = a * b, both truncated to MAX_ISOTOPES terms */
static void convolve(const double *a, const double *b, double *p)
{
    double r[MAX_ISOTOPES] = {0};
    for (int i = 0; i < MAX_ISOTOPES; i++) {
        if (a[i] == 0) continue;
        for (int j = 0; i + j < MAX_ISOTOPES; j++) r[i + j] += a[i] * b[j];
    }
    memcpy(p, r, sizeof r);
}

/* Isotope pattern of `count` atoms of one element (by extra neutrons), by repeated squaring. */
static void element_power(const double *abundance, int isotopes, long count, double *p)
{
    double base[MAX_ISOTOPES] = {0}, result[MAX_ISOTOPES] = {0};
    memcpy(base, abundance, sizeof(double) * isotopes);
    result[0] = 1;
    while (count > 0) {
        if (count & 1) convolve(result, base, result);
        convolve(base, base, base);
        count >>= 1;
    }
    memcpy(p, result, sizeof result);
}

/* Isotope envelope of an averagine molecule of the given mass: p[k] for k < count (count covers the
   envelope down to 0.01% of its tallest peak). */
static int envelope(double mass, double *p)
{
    static const double carbon[] = {0.9893, 0.0107};
    static const double hydrogen[] = {0.999885, 0.000115};
    static const double nitrogen[] = {0.99636, 0.00364};
    static const double oxygen[] = {0.99757, 0.00038, 0.00205};
    static const double sulfur[] = {0.9499, 0.0075, 0.0425, 0, 0.0001};
    double units = mass / AVERAGINE_MASS, part[MAX_ISOTOPES];

    memset(p, 0, sizeof(double) * MAX_ISOTOPES);
    p[0] = 1;
    element_power(carbon, 2, lround(units * 4.9384), part); convolve(p, part, p);
    element_power(hydrogen, 2, lround(units * 7.7583), part); convolve(p, part, p);
    element_power(nitrogen, 2, lround(units * 1.3577), part); convolve(p, part, p);
    element_power(oxygen, 3, lround(units * 1.4773), part); convolve(p, part, p);
    element_power(sulfur, 5, lround(units * 0.0417), part); convolve(p, part, p);

    double max = 0;
    int count = 0;
    for (int k = 0; k < MAX_ISOTOPES; k++) if (p[k] > max) max = p[k];
    for (int k = 0; k < MAX_ISOTOPES; k++) if (p[k] >= 1e-4 * max) count = k + 1;
    return count;
}

/* Envelopes of masses within one 25 Da bucket hardly differ, so each bucket's envelope is worked out once
   per call. */
#define BUCKET_DA 25.0
typedef struct { int buckets; double *p; int *count; } envelope_cache;

static int cached_envelope(envelope_cache *cache, double mass, const double **p)
{
    int bucket = (int)(mass / BUCKET_DA);
    if (bucket < 0) bucket = 0;
    if (bucket >= cache->buckets) bucket = cache->buckets - 1;
    double *slot = cache->p + (size_t)bucket * MAX_ISOTOPES;
    if (cache->count[bucket] == 0) cache->count[bucket] = envelope((bucket + 0.5) * BUCKET_DA, slot);
    *p = slot;
    return cache->count[bucket];
}

/* The tallest peak within tol of mz (searching the peaks sorted by m/z); -1 when there is none. */
static int find_peak(const peak *by_position, int n, double mz, double tol)
{
    int lo = 0, hi = n;
    while (lo < hi) {
        int mid = (lo + hi) / 2;
        if (by_position[mid].mz < mz - tol) lo = mid + 1; else hi = mid;
    }
    int best = -1;
    for (int i = lo; i < n && by_position[i].mz <= mz + tol; i++)
        if (best < 0 || by_position[i].height > by_position[best].height) best = i;
    return best;
}

typedef struct { double cosine, score, monoMz, abundance; int matched; int members[MAX_ISOTOPES]; int count; } fit;

/* Compares the envelope of charge z, with the peak at mz taken as isotope number `index`, to the peaks. */
static fit try_envelope(const peak *by_position, int n, double mz, double height, int z, int index, const double *p, int count)
{
    fit f;
    memset(&f, 0, sizeof f);
    double spacing = ISOTOPE_SPACING / z, tol = fmin(0.25 * spacing, 0.05);
    double monoMz = mz - index * spacing, dot = 0, obs2 = 0, theo2 = 0, between = 0, weight = 0, weightedMono = 0;
    double pmax = 0;
    for (int k = 0; k < count; k++) if (p[k] > pmax) pmax = p[k];
    for (int k = 0; k < count; k++) {
        double theo = p[k] / p[index] * height;
        if (p[k] < 0.01 * pmax) { f.members[k] = -1; continue; }
        int found = find_peak(by_position, n, monoMz + k * spacing, tol);
        double obs = found >= 0 && !by_position[found].used ? by_position[found].height : 0;
        f.members[k] = obs > 0 ? found : -1;
        if (obs > 0) {
            f.matched++;
            weight += obs;
            weightedMono += obs * (by_position[found].mz - k * spacing);
        }
        dot += obs * theo;
        obs2 += obs * obs;
        theo2 += theo * theo;
        int half = find_peak(by_position, n, monoMz + (k + 0.5) * spacing, tol);
        if (half >= 0 && !by_position[half].used) between += by_position[half].height;
    }
    f.count = count;
    if (obs2 == 0 || theo2 == 0) return f;
    f.cosine = dot / sqrt(obs2 * theo2);
    f.score = f.cosine * (1 - between / (between + weight));
    f.monoMz = weightedMono / weight;
    f.abundance = weight;
    return f;
}

/* Mean number of extra neutrons of the averagine envelope of a mass (average minus monoisotopic mass). */
static double mean_isotope(double mass)
{
    double p[MAX_ISOTOPES], sum = 0, weighted = 0;
    int count = envelope(mass, p);
    for (int k = 0; k < count; k++) { sum += p[k]; weighted += k * p[k]; }
    return weighted / sum;
}

static int thrash(const char *outputPkl, const char *outputThrash, double lowMz, double highMz, double minSn,
                  double minRl, int maxCharge, int maxMass, const double *intensity, const double *mz, int dataCount,
                  const double *noiseMz, const double *noiseLevel, const double *noiseBaseline, int noiseCount,
                  progress_callback callback)
{
    if (!mz || !intensity || dataCount < 0 || maxCharge < 1) return -1;

    point *data = malloc(sizeof(point) * (dataCount > 0 ? dataCount : 1));
    point *level = malloc(sizeof(point) * (noiseCount > 0 ? noiseCount : 1));
    point *base = malloc(sizeof(point) * (noiseCount > 0 ? noiseCount : 1));
    peak *peaks = malloc(sizeof(peak) * (dataCount > 0 ? dataCount : 1));
    result *results = malloc(sizeof(result) * (dataCount > 0 ? dataCount : 1));
    if (!data || !level || !base || !peaks || !results) {
        free(data); free(level); free(base); free(peaks); free(results);
        return -1;
    }

    for (int i = 0; i < dataCount; i++) { data[i].mz = mz[i]; data[i].y = intensity[i]; }
    qsort(data, dataCount, sizeof(point), by_mz);

    int levels = 0;
    if (noiseMz && noiseLevel && noiseCount > 0) {
        for (int i = 0; i < noiseCount; i++) {
            level[i].mz = base[i].mz = noiseMz[i];
            level[i].y = noiseLevel[i];
            base[i].y = noiseBaseline ? noiseBaseline[i] : 0;
        }
        qsort(level, noiseCount, sizeof(point), by_mz);
        qsort(base, noiseCount, sizeof(point), by_mz);
        levels = noiseCount;
    }

    /* Peaks: local maxima of the profile, apex by a parabola through three points. */
    int peakCount = 0;
    for (int i = 0; i < dataCount; i++) {
        double y = data[i].y;
        if (y <= 0) continue;
        if (i > 0 && data[i - 1].y > y) continue;
        if (i + 1 < dataCount && data[i + 1].y >= y) continue;
        double apexMz = data[i].mz, apex = y;
        if (i > 0 && i + 1 < dataCount) {
            double x0 = data[i - 1].mz, x1 = data[i].mz, x2 = data[i + 1].mz;
            double y0 = data[i - 1].y, y2 = data[i + 1].y;
            double d = (x0 - x1) * (x0 - x2) * (x1 - x2);
            double a = (x2 * (y - y0) + x1 * (y0 - y2) + x0 * (y2 - y)) / d;
            double b = (x2 * x2 * (y0 - y) + x1 * x1 * (y2 - y0) + x0 * x0 * (y - y2)) / d;
            double c = y - a * x1 * x1 - b * x1;
            if (a < 0) {
                apexMz = -b / (2 * a);
                apex = c - b * b / (4 * a);
            }
        }
        if (apexMz < lowMz || apexMz > highMz) continue;
        double noise = levels > 0 ? interpolate(level, levels, apexMz) : 0;
        double baseline = levels > 0 ? interpolate(base, levels, apexMz) : 0;
        if (noise > 0 && (apex - baseline) / noise < minSn) continue;
        peaks[peakCount].mz = apexMz;
        peaks[peakCount].height = apex - baseline;
        peaks[peakCount].used = 0;
        peakCount++;
    }

    /* peaks stay sorted by m/z; order[] walks them tallest first. */
    peak *tallest = malloc(sizeof(peak) * (peakCount > 0 ? peakCount : 1));
    int *order = malloc(sizeof(int) * (peakCount > 0 ? peakCount : 1));
    memcpy(tallest, peaks, sizeof(peak) * peakCount);
    for (int i = 0; i < peakCount; i++) tallest[i].used = i;  /* carries the index into peaks */
    qsort(tallest, peakCount, sizeof(peak), by_height_desc);
    for (int i = 0; i < peakCount; i++) order[i] = tallest[i].used;
    free(tallest);

    int resultCount = 0;
    envelope_cache cache;
    cache.buckets = (int)(maxMass / BUCKET_DA) + 2;
    cache.p = calloc((size_t)cache.buckets * MAX_ISOTOPES, sizeof(double));
    cache.count = calloc(cache.buckets, sizeof(int));
    for (int o = 0; o < peakCount; o++) {
        if (callback && (o % 16 == 0)) callback(o, peakCount);
        peak *current = &peaks[order[o]];
        if (current->used) continue;

        fit best;
        memset(&best, 0, sizeof best);
        int bestCharge = 0;
        for (int z = 1; z <= maxCharge; z++) {
            double mass = (current->mz - PROTON) * z;
            if (mass > maxMass) break;
            const double *p;
            int count = cached_envelope(&cache, mass, &p), top = 0;
            for (int k = 1; k < count; k++) if (p[k] > p[top]) top = k;
            /* the tallest peak is tried as the envelope's tallest isotope and its neighbours */
            for (int shift = -2; shift <= 2; shift++) {
                int index = top + shift;
                if (index < 0 || index >= count || p[index] < 0.05 * p[top]) continue;
                fit f = try_envelope(peaks, peakCount, current->mz, current->height, z, index, p, count);
                if (f.matched >= 2 && f.score > best.score) { best = f; bestCharge = z; }
            }
        }

        if (bestCharge == 0 || best.cosine < minRl) continue;

        for (int k = 0; k < best.count; k++)
            if (best.members[k] >= 0) peaks[best.members[k]].used = 1;
        current->used = 1;
        results[resultCount].mz = current->mz;
        results[resultCount].charge = bestCharge;
        results[resultCount].mass = (best.monoMz - PROTON) * bestCharge;
        results[resultCount].fit = best.cosine;
        results[resultCount].abundance = best.abundance;
        resultCount++;
    }
    if (callback) callback(peakCount, peakCount);

    qsort(results, resultCount, sizeof(result), by_mass);

    int status = resultCount;
    if (outputPkl) {
        FILE *f = fopen(outputPkl, "w");
        if (!f) status = -1;
        else {
            for (int i = 0; i < resultCount; i++)
                fprintf(f, "%.6f\t%d\t%.6f\t%.4f\t%.4f\n", results[i].mz, results[i].charge, results[i].mass,
                        results[i].fit, results[i].abundance);
            fclose(f);
        }
    }
    if (outputThrash) {
        FILE *f = fopen(outputThrash, "w");
        if (!f) status = -1;
        else {
            fprintf(f, "MonoisotopicMass\tAverageMass\tCharge\tMz\tFit\tAbundance\n");
            for (int i = 0; i < resultCount; i++) {
                double average = results[i].mass + mean_isotope(results[i].mass) * ISOTOPE_SPACING;
                fprintf(f, "%.6f\t%.6f\t%d\t%.6f\t%.4f\t%.4f\n", results[i].mass, average, results[i].charge,
                        results[i].mz, results[i].fit, results[i].abundance);
            }
            fclose(f);
        }
    }

    free(data); free(level); free(base); free(peaks); free(results); free(order); free(cache.p); free(cache.count);
    return status;
}

MIDAS_EXPORT int32_t SimplifiedThrashRawProgress(const char *outputFilepathPkl, const char *outputFilepathThrash,
    double lowMz, double highMz, double minSn, double minRl, int32_t maxCharge, int32_t maxMassDa,
    const double *intensity, const double *mz, int32_t dataCount, const double *noiseMz, const double *noiseLevel,
    const double *noiseBaseline, int32_t noiseCount, progress_callback callback)
{
    return thrash(outputFilepathPkl, outputFilepathThrash, lowMz, highMz, minSn, minRl, maxCharge, maxMassDa,
                  intensity, mz, dataCount, noiseMz, noiseLevel, noiseBaseline, noiseCount, callback);
}

MIDAS_EXPORT int32_t SimplifiedThrashRaw(const char *outputFilepathPkl, const char *outputFilepathThrash,
    double lowMz, double highMz, double minSn, double minRl, int32_t maxCharge, int32_t maxMassDa,
    const double *intensity, const double *mz, int32_t dataCount, const double *noiseMz, const double *noiseLevel,
    const double *noiseBaseline, int32_t noiseCount)
{
    return thrash(outputFilepathPkl, outputFilepathThrash, lowMz, highMz, minSn, minRl, maxCharge, maxMassDa,
                  intensity, mz, dataCount, noiseMz, noiseLevel, noiseBaseline, noiseCount, NULL);
}
