/*
 * Stand-in for the instrument maker's native "timsdata" library that 031's TdfReader, TsfReader and
 * NativeTsfReader call through DllImport. Written from those callers; exports exactly the functions they
 * import and does the reading for real on a peak file of the stand-in's own layout.
 *
 * tims_open_v2 / tsf_open take the acquisition directory and open "analysis.tdf_bin" / "analysis.tsf_bin"
 * in it (the SQLite analysis.tdf / analysis.tsf beside it is read by the managed side). Layout of the peak
 * file (little endian, packed):
 *   header    char magic[8] = "TDSTAND1"; double c0, c1, c2 (calibration: m/z = c0 + c1*i + c2*i*i for
 *             index i); uint32 index_count (length of a profile spectrum); uint32 frame_count
 *   directory frame_count x { int64 frame_id; uint32 peak_count; uint32 reserved; uint64 offset }
 *   peaks     at offset, peak_count x { uint32 scan; uint32 index; float intensity }
 * A line (centroided) spectrum of a frame sums the intensities of its peaks with one index over the
 * requested scans and lists them by rising index; a profile spectrum is the dense sum over all indices
 * 0..index_count-1. A handle is an index into a table of open files (slot + 1; 0 means the open failed).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#if defined(_WIN32)
#define TIMS_EXPORT __declspec(dllexport)
#else
#define TIMS_EXPORT __attribute__((visibility("default")))
#endif

#pragma pack(push, 1)
typedef struct { char magic[8]; double c0, c1, c2; uint32_t index_count; uint32_t frame_count; } FILE_HEADER;
typedef struct { int64_t frame_id; uint32_t peak_count; uint32_t reserved; uint64_t offset; } FRAME_ENTRY;
typedef struct { uint32_t scan; uint32_t index; float intensity; } PEAK;
#pragma pack(pop)

typedef struct {
    FILE_HEADER header;
    FRAME_ENTRY *frames;
    PEAK **peaks;
} DATA_FILE;

typedef void (*centroid_callback)(int64_t id, uint32_t num_peaks, const double *mz, const float *intensities, void *user);
typedef void (*profile_callback)(int64_t id, uint32_t num_points, const int32_t *intensities, void *user);

static DATA_FILE **table = NULL;
static int tableSize = 0;
static pthread_mutex_t tableLock = PTHREAD_MUTEX_INITIALIZER;

static void free_file(DATA_FILE *f)
{
    uint32_t i;
    if (!f) return;
    if (f->peaks) for (i = 0; i < f->header.frame_count; i++) free(f->peaks[i]);
    free(f->peaks);
    free(f->frames);
    free(f);
}

static DATA_FILE *load_file(const char *directory, const char *name)
{
    size_t n = strlen(directory) + strlen(name) + 2;
    char *path = (char *)malloc(n);
    FILE *fp;
    DATA_FILE *f;
    uint32_t i;
    if (!path) return NULL;
    snprintf(path, n, "%s/%s", directory, name);
    fp = fopen(path, "rb");
    free(path);
    if (!fp) return NULL;
    f = (DATA_FILE *)calloc(1, sizeof(DATA_FILE));
    if (!f || fread(&f->header, sizeof(FILE_HEADER), 1, fp) != 1 || memcmp(f->header.magic, "TDSTAND1", 8) != 0) goto fail;
    f->frames = (FRAME_ENTRY *)calloc(f->header.frame_count ? f->header.frame_count : 1, sizeof(FRAME_ENTRY));
    f->peaks = (PEAK **)calloc(f->header.frame_count ? f->header.frame_count : 1, sizeof(PEAK *));
    if (!f->frames || !f->peaks) goto fail;
    if (f->header.frame_count && fread(f->frames, sizeof(FRAME_ENTRY), f->header.frame_count, fp) != f->header.frame_count) goto fail;
    for (i = 0; i < f->header.frame_count; i++) {
        uint32_t count = f->frames[i].peak_count;
        f->peaks[i] = (PEAK *)malloc(sizeof(PEAK) * (count ? count : 1));
        if (!f->peaks[i]) goto fail;
        if (count && (fseek(fp, (long)f->frames[i].offset, SEEK_SET) != 0 || fread(f->peaks[i], sizeof(PEAK), count, fp) != count)) goto fail;
    }
    fclose(fp);
    return f;
fail:
    fclose(fp);
    free_file(f);
    return NULL;
}

static uint64_t open_file(const char *directory, const char *name)
{
    DATA_FILE *f;
    int i, slot = -1;
    if (!directory) return 0;
    f = load_file(directory, name);
    if (!f) return 0;
    pthread_mutex_lock(&tableLock);
    for (i = 0; i < tableSize; i++) if (!table[i]) { slot = i; break; }
    if (slot < 0) {
        DATA_FILE **grown = (DATA_FILE **)realloc(table, sizeof(DATA_FILE *) * (tableSize + 16));
        if (!grown) { pthread_mutex_unlock(&tableLock); free_file(f); return 0; }
        table = grown;
        for (i = tableSize; i < tableSize + 16; i++) table[i] = NULL;
        slot = tableSize;
        tableSize += 16;
    }
    table[slot] = f;
    pthread_mutex_unlock(&tableLock);
    return (uint64_t)slot + 1;
}

static void close_file(uint64_t handle)
{
    DATA_FILE *f = NULL;
    pthread_mutex_lock(&tableLock);
    if (handle >= 1 && handle <= (uint64_t)tableSize) { f = table[handle - 1]; table[handle - 1] = NULL; }
    pthread_mutex_unlock(&tableLock);
    free_file(f);
}

static DATA_FILE *lookup(uint64_t handle)
{
    DATA_FILE *f = NULL;
    pthread_mutex_lock(&tableLock);
    if (handle >= 1 && handle <= (uint64_t)tableSize) f = table[handle - 1];
    pthread_mutex_unlock(&tableLock);
    return f;
}

static int find_frame(const DATA_FILE *f, int64_t id)
{
    uint32_t i;
    for (i = 0; i < f->header.frame_count; i++) if (f->frames[i].frame_id == id) return (int)i;
    return -1;
}

static double index_to_mz(const DATA_FILE *f, double index)
{
    return f->header.c0 + f->header.c1 * index + f->header.c2 * index * index;
}

/* Dense profile of one frame over the scans [scan_begin, scan_end); NULL when the frame is unknown. */
static uint32_t *frame_profile(const DATA_FILE *f, int64_t id, uint32_t scan_begin, uint32_t scan_end)
{
    int k = find_frame(f, id);
    uint32_t i, *profile;
    if (k < 0) return NULL;
    profile = (uint32_t *)calloc(f->header.index_count ? f->header.index_count : 1, sizeof(uint32_t));
    if (!profile) return NULL;
    for (i = 0; i < f->frames[k].peak_count; i++) {
        const PEAK *p = &f->peaks[k][i];
        if (p->scan < scan_begin || p->scan >= scan_end || p->index >= f->header.index_count) continue;
        profile[p->index] += (uint32_t)(p->intensity + 0.5f);
    }
    return profile;
}

/* Line spectrum: the summed intensity per index over [scan_begin, scan_end), by rising index. */
static uint32_t frame_lines(const DATA_FILE *f, int64_t id, uint32_t scan_begin, uint32_t scan_end, double **indices, float **intensities)
{
    int k = find_frame(f, id);
    uint32_t i, j, n = 0, count;
    double *idx;
    float *val;
    *indices = NULL;
    *intensities = NULL;
    if (k < 0) return 0;
    count = f->frames[k].peak_count;
    idx = (double *)malloc(sizeof(double) * (count ? count : 1));
    val = (float *)malloc(sizeof(float) * (count ? count : 1));
    if (!idx || !val) { free(idx); free(val); return 0; }
    for (i = 0; i < count; i++) {
        const PEAK *p = &f->peaks[k][i];
        if (p->scan < scan_begin || p->scan >= scan_end) continue;
        /* insertion by index keeps the list sorted and merges peaks of one index */
        for (j = 0; j < n && idx[j] < (double)p->index; j++) ;
        if (j < n && idx[j] == (double)p->index) { val[j] += p->intensity; continue; }
        memmove(idx + j + 1, idx + j, sizeof(double) * (n - j));
        memmove(val + j + 1, val + j, sizeof(float) * (n - j));
        idx[j] = (double)p->index;
        val[j] = p->intensity;
        n++;
    }
    *indices = idx;
    *intensities = val;
    return n;
}

/* ---- TDF ---- */

TIMS_EXPORT uint64_t tims_open_v2(const char *analysis_directory_name, uint32_t use_recalibrated_state, uint32_t pressure_compensation_strategy)
{
    (void)use_recalibrated_state;
    (void)pressure_compensation_strategy;
    return open_file(analysis_directory_name, "analysis.tdf_bin");
}

TIMS_EXPORT void tims_close(uint64_t handle)
{
    close_file(handle);
}

/* Returns 1 on success and 0 on failure (unknown handle or frame), as the callback gives the data. */
TIMS_EXPORT uint32_t tims_extract_centroided_spectrum_for_frame_v2(uint64_t handle, int64_t frame_id, uint32_t scan_begin, uint32_t scan_end, centroid_callback callback, void *user_data)
{
    DATA_FILE *f = lookup(handle);
    double *indices, *mz;
    float *intensities;
    uint32_t n, i;
    if (!f || !callback || find_frame(f, frame_id) < 0) return 0;
    n = frame_lines(f, frame_id, scan_begin, scan_end, &indices, &intensities);
    if (!indices) return 0;
    mz = (double *)malloc(sizeof(double) * (n ? n : 1));
    if (!mz) { free(indices); free(intensities); return 0; }
    for (i = 0; i < n; i++) mz[i] = index_to_mz(f, indices[i]);
    callback(frame_id, n, mz, intensities, user_data);
    free(mz);
    free(indices);
    free(intensities);
    return 1;
}

TIMS_EXPORT uint32_t tims_extract_profile_for_frame(uint64_t handle, int64_t frame_id, uint32_t scan_begin, uint32_t scan_end, profile_callback callback, void *user_data)
{
    DATA_FILE *f = lookup(handle);
    uint32_t *profile;
    if (!f || !callback) return 0;
    profile = frame_profile(f, frame_id, scan_begin, scan_end);
    if (!profile) return 0;
    callback(frame_id, f->header.index_count, (const int32_t *)profile, user_data);
    free(profile);
    return 1;
}

/* Converts count (possibly fractional) indices of a frame to m/z by the file's calibration; 1 on success. */
TIMS_EXPORT uint32_t tims_index_to_mz(uint64_t handle, int64_t frame_id, const double *index, double *mz, uint32_t count)
{
    DATA_FILE *f = lookup(handle);
    uint32_t i;
    (void)frame_id;
    if (!f || !index || !mz) return 0;
    for (i = 0; i < count; i++) mz[i] = index_to_mz(f, index[i]);
    return 1;
}

/* ---- TSF ---- */

TIMS_EXPORT uint64_t tsf_open(const char *analysis_directory_name, uint32_t use_recalibrated_state)
{
    (void)use_recalibrated_state;
    return open_file(analysis_directory_name, "analysis.tsf_bin");
}

TIMS_EXPORT void tsf_close(uint64_t handle)
{
    close_file(handle);
}

/* Fills at most length peaks and returns the number the frame holds (the caller retries with a larger
 * buffer when that is more); -1 for an unknown handle or frame. */
TIMS_EXPORT int32_t tsf_read_line_spectrum_v2(uint64_t handle, int64_t frame_id, double *index_array, float *intensity_array, int32_t length)
{
    DATA_FILE *f = lookup(handle);
    double *indices;
    float *intensities;
    uint32_t n, i;
    if (!f || find_frame(f, frame_id) < 0) return -1;
    n = frame_lines(f, frame_id, 0, UINT32_MAX, &indices, &intensities);
    if (!indices) return -1;
    for (i = 0; i < n && (int32_t)i < length; i++) {
        if (index_array) index_array[i] = indices[i];
        if (intensity_array) intensity_array[i] = intensities[i];
    }
    free(indices);
    free(intensities);
    return (int32_t)n;
}

TIMS_EXPORT int32_t tsf_read_profile_spectrum_v2(uint64_t handle, int64_t frame_id, uint32_t *profile_array, int32_t length)
{
    DATA_FILE *f = lookup(handle);
    uint32_t *profile, i;
    if (!f) return -1;
    profile = frame_profile(f, frame_id, 0, UINT32_MAX);
    if (!profile) return -1;
    for (i = 0; i < f->header.index_count && (int32_t)i < length; i++) if (profile_array) profile_array[i] = profile[i];
    free(profile);
    return (int32_t)f->header.index_count;
}

/* Converts length (possibly fractional) indices to m/z by the file's calibration; 1 on success. */
TIMS_EXPORT uint32_t tsf_index_to_mz(uint64_t handle, int64_t frame_id, const double *index, double *mz, uint32_t length)
{
    return tims_index_to_mz(handle, frame_id, index, mz, length);
}
