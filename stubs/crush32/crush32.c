/*
 * Stand-in für crush32.dll, die Crusher-Bibliothek, mit der CCrusher .arq-Archive entpackt.
 * Nur die Funktionen, die CCrusher aufruft, mit CCrushers CX_-Rückgabewerten. Das Lesen der
 * Archive übernimmt libarchive: ein .arq ist hier jedes Archiv, das libarchive liest.
 * Gebaut wird sie als libcrush32.so neben Patcher.exe, wo Mono sie für [DllImport("crush32.dll")] findet.
 */
#include <archive.h>
#include <archive_entry.h>
#include <fnmatch.h>
#include <limits.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define CX_SUCCESS 0
#define CX_NOEXIST -4
#define CX_BADARCHIVE -5
#define CX_BADCRC -7
#define CX_BUSY -11
#define CX_FWRITE -13
#define CX_BADARG -14
#define CX_PATHS 0x0001

static char g_archive[PATH_MAX];
static char g_pattern[PATH_MAX];
static char g_dest[PATH_MAX];
static char g_temp[PATH_MAX];
static unsigned g_mode;
static int g_open;

/* Windows-Pfade der Aufrufer (mit \) in Pfade dieses Systems wandeln */
static void copy_path(char *dst, const char *src)
{
    snprintf(dst, PATH_MAX, "%s", src ? src : "");
    for (char *p = dst; *p; p++)
        if (*p == '\\')
            *p = '/';
}

static struct archive *open_reader(const char *name)
{
    struct archive *a = archive_read_new();
    archive_read_support_filter_all(a);
    archive_read_support_format_all(a);
    if (archive_read_open_filename(a, name, 10240) != ARCHIVE_OK) {
        archive_read_free(a);
        return NULL;
    }
    return a;
}

short cxInit(void) { return CX_SUCCESS; }

short cxCleanup(void)
{
    g_open = 0;
    return CX_SUCCESS;
}

short cxTempPath(const char *path)
{
    copy_path(g_temp, path);
    return CX_SUCCESS;
}

short cxOpenArchive(const char *name, unsigned mode)
{
    struct archive_entry *entry;
    struct archive *a;
    int rc;
    if (g_open)
        return CX_BUSY;
    copy_path(g_archive, name);
    if (access(g_archive, R_OK) != 0)
        return CX_NOEXIST;
    a = open_reader(g_archive);
    if (a == NULL)
        return CX_BADARCHIVE;
    rc = archive_read_next_header(a, &entry);
    archive_read_free(a);
    if (rc != ARCHIVE_OK && rc != ARCHIVE_WARN)
        return CX_BADARCHIVE;
    g_mode = mode;
    g_pattern[0] = g_dest[0] = 0;
    g_open = 1;
    return CX_SUCCESS;
}

short cxCloseArchive(void)
{
    g_open = 0;
    return CX_SUCCESS;
}

/* merkt Muster und Ziel; entpackt wird mit cxProcessArchive */
short cxExtract(const char *pattern, const char *dest)
{
    if (!g_open || pattern == NULL || dest == NULL)
        return CX_BADARG;
    snprintf(g_pattern, PATH_MAX, "%s", pattern);
    copy_path(g_dest, dest);
    return CX_SUCCESS;
}

static int matches(const char *path)
{
    const char *name = strrchr(path, '/');
    name = name ? name + 1 : path;
    return strcmp(g_pattern, "*.*") == 0 || fnmatch(g_pattern, name, 0) == 0;
}

short cxProcessArchive(void)
{
    struct archive_entry *entry;
    struct archive *a, *disk;
    char target[PATH_MAX];
    short result = CX_SUCCESS;
    int rc;
    if (!g_open || g_dest[0] == 0)
        return CX_BADARG;
    a = open_reader(g_archive);
    if (a == NULL)
        return CX_BADARCHIVE;
    disk = archive_write_disk_new();
    archive_write_disk_set_options(disk, ARCHIVE_EXTRACT_TIME | ARCHIVE_EXTRACT_SECURE_NODOTDOT
                                   | ARCHIVE_EXTRACT_SECURE_SYMLINKS);
    while ((rc = archive_read_next_header(a, &entry)) == ARCHIVE_OK || rc == ARCHIVE_WARN) {
        const char *path = archive_entry_pathname(entry);
        const char *name = strrchr(path, '/');
        if (archive_entry_filetype(entry) == AE_IFDIR || !matches(path))
            continue;
        /* ohne CX_PATHS nur der Dateiname */
        snprintf(target, PATH_MAX, "%s/%s", g_dest, (g_mode & CX_PATHS) || name == NULL ? path : name + 1);
        archive_entry_set_pathname(entry, target);
        if (archive_write_header(disk, entry) != ARCHIVE_OK) {
            result = CX_FWRITE;
            break;
        }
        const void *buf;
        size_t size;
        la_int64_t offset;
        while ((rc = archive_read_data_block(a, &buf, &size, &offset)) == ARCHIVE_OK)
            if (archive_write_data_block(disk, buf, size, offset) != ARCHIVE_OK) {
                result = CX_FWRITE;
                break;
            }
        if (result == CX_SUCCESS && rc != ARCHIVE_EOF)
            result = CX_BADCRC;
        if (archive_write_finish_entry(disk) != ARCHIVE_OK && result == CX_SUCCESS)
            result = CX_FWRITE;
        if (result != CX_SUCCESS)
            break;
    }
    if (result == CX_SUCCESS && rc != ARCHIVE_EOF)
        result = CX_BADARCHIVE;
    archive_write_free(disk);
    archive_read_free(a);
    return result;
}
