/*
 * Stand-in for the instrument maker's native "baf2sql_c" library that 031's BafReader calls through
 * DllImport. Written from that caller; exports exactly the functions it imports and does the work for real
 * on files of the stand-in's own layout.
 *
 * baf2sql_get_sqlite_cache_filename names the SQLite cache beside the BAF file: "<dir>/analysis.sqlite"
 * for "<dir>/analysis.baf" (the cache, with its Spectra and AcquisitionKeys tables, is read by the managed
 * side). baf2sql_array_open_storage opens the BAF file itself as the array storage, in this layout (little
 * endian, packed):
 *   header    char magic[8] = "BAFSTND1"; uint64 array_count
 *   directory array_count x { uint64 id; uint64 element_count; uint64 offset }
 *   arrays    at offset, element_count doubles
 * The ids are the ones the cache's Spectra rows name (LineMzId, LineIntensityId, ProfileMzId,
 * ProfileIntensityId). A handle is an index into a table of open storages (slot + 1; 0 means failure).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#if defined(_WIN32)
#define BAF_EXPORT __declspec(dllexport)
#else
#define BAF_EXPORT __attribute__((visibility("default")))
#endif

#pragma pack(push, 1)
typedef struct { char magic[8]; uint64_t array_count; } STORAGE_HEADER;
typedef struct { uint64_t id; uint64_t element_count; uint64_t offset; } ARRAY_ENTRY;
#pragma pack(pop)

typedef struct {
    uint64_t count;
    ARRAY_ENTRY *entries;
    double **arrays;
} STORAGE;

static STORAGE **table = NULL;
static int tableSize = 0;
static pthread_mutex_t tableLock = PTHREAD_MUTEX_INITIALIZER;

static void free_storage(STORAGE *s)
{
    uint64_t i;
    if (!s) return;
    if (s->arrays) for (i = 0; i < s->count; i++) free(s->arrays[i]);
    free(s->arrays);
    free(s->entries);
    free(s);
}

static STORAGE *load_storage(const char *path)
{
    STORAGE_HEADER header;
    STORAGE *s;
    uint64_t i;
    FILE *fp = fopen(path, "rb");
    if (!fp) return NULL;
    s = (STORAGE *)calloc(1, sizeof(STORAGE));
    if (!s || fread(&header, sizeof(header), 1, fp) != 1 || memcmp(header.magic, "BAFSTND1", 8) != 0) goto fail;
    s->count = header.array_count;
    s->entries = (ARRAY_ENTRY *)calloc(s->count ? s->count : 1, sizeof(ARRAY_ENTRY));
    s->arrays = (double **)calloc(s->count ? s->count : 1, sizeof(double *));
    if (!s->entries || !s->arrays) goto fail;
    if (s->count && fread(s->entries, sizeof(ARRAY_ENTRY), s->count, fp) != s->count) goto fail;
    for (i = 0; i < s->count; i++) {
        uint64_t n = s->entries[i].element_count;
        s->arrays[i] = (double *)malloc(sizeof(double) * (n ? n : 1));
        if (!s->arrays[i]) goto fail;
        if (n && (fseek(fp, (long)s->entries[i].offset, SEEK_SET) != 0 || fread(s->arrays[i], sizeof(double), n, fp) != n)) goto fail;
    }
    fclose(fp);
    return s;
fail:
    fclose(fp);
    free_storage(s);
    return NULL;
}

static STORAGE *lookup(uint64_t handle)
{
    STORAGE *s = NULL;
    pthread_mutex_lock(&tableLock);
    if (handle >= 1 && handle <= (uint64_t)tableSize) s = table[handle - 1];
    pthread_mutex_unlock(&tableLock);
    return s;
}

static int find_array(const STORAGE *s, uint64_t id)
{
    uint64_t i;
    for (i = 0; i < s->count; i++) if (s->entries[i].id == id) return (int)i;
    return -1;
}

/* Writes "<directory of baf_filename>/analysis.sqlite" into buf when it fits (len includes the NUL) and
 * returns the length it needs, NUL included; 0 when baf_filename is missing. */
BAF_EXPORT uint32_t baf2sql_get_sqlite_cache_filename(char *sql_filename_buf, uint32_t len, const char *baf_filename)
{
    const char *slash;
    size_t dirLength, need;
    static const char cacheName[] = "analysis.sqlite";
    if (!baf_filename) return 0;
    slash = strrchr(baf_filename, '/');
    dirLength = slash ? (size_t)(slash - baf_filename) + 1 : 0;
    need = dirLength + sizeof(cacheName);
    if (sql_filename_buf && len >= need) {
        memcpy(sql_filename_buf, baf_filename, dirLength);
        memcpy(sql_filename_buf + dirLength, cacheName, sizeof(cacheName));
    }
    return (uint32_t)need;
}

BAF_EXPORT uint64_t baf2sql_array_open_storage(int ignore_calibrator_ami, const char *filename)
{
    STORAGE *s;
    int i, slot = -1;
    (void)ignore_calibrator_ami;
    if (!filename) return 0;
    s = load_storage(filename);
    if (!s) return 0;
    pthread_mutex_lock(&tableLock);
    for (i = 0; i < tableSize; i++) if (!table[i]) { slot = i; break; }
    if (slot < 0) {
        STORAGE **grown = (STORAGE **)realloc(table, sizeof(STORAGE *) * (tableSize + 16));
        if (!grown) { pthread_mutex_unlock(&tableLock); free_storage(s); return 0; }
        table = grown;
        for (i = tableSize; i < tableSize + 16; i++) table[i] = NULL;
        slot = tableSize;
        tableSize += 16;
    }
    table[slot] = s;
    pthread_mutex_unlock(&tableLock);
    return (uint64_t)slot + 1;
}

BAF_EXPORT void baf2sql_array_close_storage(uint64_t handle)
{
    STORAGE *s = NULL;
    pthread_mutex_lock(&tableLock);
    if (handle >= 1 && handle <= (uint64_t)tableSize) { s = table[handle - 1]; table[handle - 1] = NULL; }
    pthread_mutex_unlock(&tableLock);
    free_storage(s);
}

/* Sets *num_elements to the length of array id; 0 for an unknown handle or id. Returns 1 when found. */
BAF_EXPORT int baf2sql_array_get_num_elements(uint64_t handle, uint64_t id, uint64_t *num_elements)
{
    STORAGE *s = lookup(handle);
    int k;
    if (!num_elements) return 0;
    *num_elements = 0;
    if (!s || (k = find_array(s, id)) < 0) return 0;
    *num_elements = s->entries[k].element_count;
    return 1;
}

/* Copies array id into the caller's buffer (sized by baf2sql_array_get_num_elements); 1 on success. */
BAF_EXPORT int baf2sql_array_read_double(uint64_t handle, uint64_t id, double *buf)
{
    STORAGE *s = lookup(handle);
    int k;
    if (!s || !buf || (k = find_array(s, id)) < 0) return 0;
    memcpy(buf, s->arrays[k], sizeof(double) * s->entries[k].element_count);
    return 1;
}
