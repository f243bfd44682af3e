/*
 * Stand-in for Windows' Kernel32 file API and Netapi32 network API, which don't exist on this
 * machine. PribeZa.exe.config maps Kernel32.dll and Netapi32 onto this library through Mono's
 * dllmap, so the program's DllImports stay as they are. It holds only the members the program
 * calls and does their work on this machine's file system.
 *
 * Paths: the prefixes \\?\ and \\?\UNC\ are dropped and backslashes become slashes. A drive path
 * X:\rest maps to $PRIBEZA_WINROOT/X/rest, a network path \\server\share\rest to
 * $PRIBEZA_WINROOT/server/share/rest; a path that starts with / stays as it is. Names match
 * without regard to case, as on Windows. The network computers are the subfolders of
 * $PRIBEZA_WINROOT that aren't drive letters, and their shares are their subfolders.
 *
 * Errors: a call that fails returns the Win32 failure value and leaves the Win32 error code in
 * errno, where Mono's SetLastError reads it. Attributes: DIRECTORY, READONLY (no write permission
 * for the owner), REPARSE_POINT (a symbolic link to a folder, as a junction on Windows) and NORMAL.
 * Times are FILETIME values (100 ns since 1601); the creation time is the inode change time, which
 * Linux can't set.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

typedef int BOOL;
typedef uint16_t WCHAR;

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_SAME_DEVICE 17
#define ERROR_NO_MORE_FILES 18
#define ERROR_GEN_FAILURE 31
#define ERROR_BAD_NETPATH 53
#define ERROR_FILE_EXISTS 80
#define ERROR_DISK_FULL 112
#define ERROR_DIR_NOT_EMPTY 145
#define ERROR_ALREADY_EXISTS 183
#define ERROR_DIRECTORY 267
#define ERROR_REQUEST_ABORTED 1235

#define FILE_ATTRIBUTE_READONLY 0x01
#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define FILE_ATTRIBUTE_NORMAL 0x80
#define FILE_ATTRIBUTE_REPARSE_POINT 0x400
#define FILE_FLAG_BACKUP_SEMANTICS 0x02000000
#define GENERIC_WRITE 0x40000000
#define COPY_FILE_FAIL_IF_EXISTS 1
#define CALLBACK_CHUNK_FINISHED 0
#define PROGRESS_CANCEL 1
#define FILETIME_1970 116444736000000000ULL
#define INVALID_HANDLE_VALUE ((intptr_t)-1)

/* CreateFile handles: far above any file descriptor, so Mono's own close of a SafeFileHandle
 * finds none of its files under them and leaves them alone. */
#define FILE_HANDLE_BASE 0x50000000
#define FILE_HANDLE_SLOTS 256

/* WIN32_FIND_DATA as DirectoryInfo.DirectoryDataStruct declares it; under Mono the names are
 * UTF-8 (CharSet.Auto). */
typedef struct {
    uint32_t attributes;
    uint32_t creation_low, creation_high, access_low, access_high, write_low, write_high;
    uint32_t size_high, size_low;
    int32_t links, reserved;
    char name[260];
    char alternate_name[14];
} FIND_DATA;

typedef struct {
    char *folder;
    char **names;
    int count, next;
} FIND;

typedef uint32_t (*COPY_PROGRESS)(int64_t total_size, int64_t total_done, int64_t stream_size,
    int64_t stream_done, uint32_t stream, uint32_t reason, void *source, void *target, void *data);

typedef struct {
    uint32_t platform_id;
    WCHAR *name;
} SERVER_INFO_100;

typedef struct {
    WCHAR *netname;
    uint32_t type;
    WCHAR *remark;
} SHARE_INFO_1;

static char *file_handles[FILE_HANDLE_SLOTS];
static unsigned file_handle_next;
static pthread_mutex_t file_handle_lock = PTHREAD_MUTEX_INITIALIZER;

/* ---- Strings and paths ---------------------------------------------------------------------- */

static char *utf8_from_utf16(const WCHAR *s)
{
    size_t n = 0, i = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1);
    for (size_t k = 0; k < n; k++) {
        uint32_t c = s[k];
        if (c >= 0xD800 && c < 0xDC00 && s[k + 1] >= 0xDC00 && s[k + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++k] - 0xDC00);
        if (c < 0x80) {
            out[i++] = (char)c;
        } else if (c < 0x800) {
            out[i++] = (char)(0xC0 | c >> 6);
            out[i++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[i++] = (char)(0xE0 | c >> 12);
            out[i++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[i++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[i++] = (char)(0xF0 | c >> 18);
            out[i++] = (char)(0x80 | (c >> 12 & 0x3F));
            out[i++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[i++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[i] = 0;
    return out;
}

/* Writes s as UTF-16 with its terminator to out, when out is given; returns the units written. */
static size_t utf16_from_utf8(const char *s, WCHAR *out)
{
    size_t n = 0;
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? 0x3F >> more : 0x7F;
        while (more-- && (*p & 0xC0) == 0x80)
            c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000) {
            if (out) {
                out[n] = (WCHAR)(0xD800 + ((c - 0x10000) >> 10));
                out[n + 1] = (WCHAR)(0xDC00 + ((c - 0x10000) & 0x3FF));
            }
            n += 2;
        } else {
            if (out)
                out[n] = (WCHAR)c;
            n++;
        }
    }
    if (out)
        out[n] = 0;
    return n + 1;
}

static const char *windows_root(void)
{
    const char *root = getenv("PRIBEZA_WINROOT");
    return root ? root : "";
}

/* Follows the path one name at a time; a name that isn't there as written takes the name in its
 * folder that differs only in case. */
static char *match_case(char *path)
{
    size_t len = strlen(path);
    for (size_t start = 0; start < len; ) {
        if (path[start] == '/') {
            start++;
            continue;
        }
        size_t end = start;
        while (end < len && path[end] != '/')
            end++;
        char keep = path[end];
        path[end] = 0;
        struct stat st;
        if (lstat(path, &st) != 0) {
            char *name = path + start;
            if (start > 0)
                path[start - 1] = 0;
            DIR *dir = opendir(start == 0 ? "." : start == 1 ? "/" : path);
            if (start > 0)
                path[start - 1] = '/';
            struct dirent *entry;
            while (dir && (entry = readdir(dir)) != NULL) {
                if (strcasecmp(entry->d_name, name) == 0) {
                    memcpy(name, entry->d_name, end - start);
                    break;
                }
            }
            if (dir)
                closedir(dir);
        }
        path[end] = keep;
        start = end;
    }
    while (len > 1 && path[len - 1] == '/')
        path[--len] = 0;
    return path;
}

static char *map_path(const char *windows_path)
{
    const char *rest = windows_path;
    int unc = 0;
    if (strncmp(rest, "\\\\?\\UNC\\", 8) == 0) {
        rest += 8;
        unc = 1;
    } else if (strncmp(rest, "\\\\?\\", 4) == 0) {
        rest += 4;
    }
    if (!unc && strncmp(rest, "\\\\", 2) == 0) {
        rest += 2;
        unc = 1;
    }
    const char *root = windows_root();
    char *path = malloc(strlen(root) + strlen(rest) + 3);
    if (unc)
        strcat(strcat(strcpy(path, root), "/"), rest);
    else if (((rest[0] | 0x20) >= 'a' && (rest[0] | 0x20) <= 'z') && rest[1] == ':')
        strcat(strcat(strcat(strcpy(path, root), "/"), (char[]){ rest[0], 0 }), rest + 2);
    else
        strcpy(path, rest);
    for (char *p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    return match_case(path);
}

static char *map_wide_path(const WCHAR *windows_path)
{
    char *utf8 = utf8_from_utf16(windows_path);
    char *path = map_path(utf8);
    free(utf8);
    return path;
}

/* The Win32 error for a path that isn't there: a missing folder on the way is
 * ERROR_PATH_NOT_FOUND, a missing last name ERROR_FILE_NOT_FOUND. */
static int missing(const char *path)
{
    char *parent = strdup(path);
    char *slash = strrchr(parent, '/');
    struct stat st;
    int code = ERROR_FILE_NOT_FOUND;
    if (slash && slash != parent) {
        *slash = 0;
        if (stat(parent, &st) != 0 || !S_ISDIR(st.st_mode))
            code = ERROR_PATH_NOT_FOUND;
    }
    free(parent);
    return code;
}

static int win32_error(int error, const char *path)
{
    switch (error) {
    case ENOENT:
        return path ? missing(path) : ERROR_FILE_NOT_FOUND;
    case ENOTDIR:
        return ERROR_PATH_NOT_FOUND;
    case EACCES: case EPERM: case EROFS:
        return ERROR_ACCESS_DENIED;
    case EEXIST:
        return ERROR_ALREADY_EXISTS;
    case ENOTEMPTY:
        return ERROR_DIR_NOT_EMPTY;
    case EXDEV:
        return ERROR_NOT_SAME_DEVICE;
    case ENOSPC:
        return ERROR_DISK_FULL;
    default:
        return ERROR_GEN_FAILURE;
    }
}

/* Frees what the call made and leaves the Win32 error code last, so nothing overwrites it. */
static BOOL done(int code, char *path, char *other)
{
    free(path);
    free(other);
    errno = code;
    return code == 0;
}

static int is_read_only(const struct stat *st)
{
    return !S_ISLNK(st->st_mode) && !(st->st_mode & S_IWUSR);
}

/* ---- Listings ------------------------------------------------------------------------------- */

static void split_filetime(const struct timespec *t, uint32_t *low, uint32_t *high)
{
    uint64_t value = (uint64_t)t->tv_sec * 10000000ULL + (uint64_t)t->tv_nsec / 100 + FILETIME_1970;
    *low = (uint32_t)value;
    *high = (uint32_t)(value >> 32);
}

static void fill_find_data(FIND_DATA *data, const char *path, const char *name)
{
    struct stat st, link;
    memset(data, 0, sizeof *data);
    if (stat(path, &st) != 0 && lstat(path, &st) != 0)
        return;
    if (S_ISDIR(st.st_mode))
        data->attributes |= FILE_ATTRIBUTE_DIRECTORY;
    if (S_ISDIR(st.st_mode) && lstat(path, &link) == 0 && S_ISLNK(link.st_mode))
        data->attributes |= FILE_ATTRIBUTE_REPARSE_POINT;
    if (is_read_only(&st))
        data->attributes |= FILE_ATTRIBUTE_READONLY;
    if (data->attributes == 0)
        data->attributes = FILE_ATTRIBUTE_NORMAL;
    split_filetime(&st.st_ctim, &data->creation_low, &data->creation_high);
    split_filetime(&st.st_atim, &data->access_low, &data->access_high);
    split_filetime(&st.st_mtim, &data->write_low, &data->write_high);
    if (!S_ISDIR(st.st_mode)) {
        data->size_low = (uint32_t)st.st_size;
        data->size_high = (uint32_t)((uint64_t)st.st_size >> 32);
    }
    data->links = (int32_t)st.st_nlink;
    strncpy(data->name, name, sizeof data->name - 1);
}

static int compare_names(const void *a, const void *b)
{
    return strcasecmp(*(char *const *)a, *(char *const *)b);
}

/* The names in a folder in name order; with only_folders, the subfolders that aren't hidden. */
static char **list_folder(const char *folder, int only_folders, int *count)
{
    DIR *dir = opendir(folder);
    if (!dir)
        return NULL;
    int size = 16;
    char **names = malloc(size * sizeof *names);
    struct dirent *entry;
    *count = 0;
    while ((entry = readdir(dir)) != NULL) {
        if (only_folders) {
            struct stat st;
            char *path = malloc(strlen(folder) + strlen(entry->d_name) + 2);
            strcat(strcat(strcpy(path, folder), "/"), entry->d_name);
            int is_folder = entry->d_name[0] != '.' && stat(path, &st) == 0 && S_ISDIR(st.st_mode);
            free(path);
            if (!is_folder)
                continue;
        }
        if (*count == size)
            names = realloc(names, (size *= 2) * sizeof *names);
        names[(*count)++] = strdup(entry->d_name);
    }
    closedir(dir);
    qsort(names, *count, sizeof *names, compare_names);
    return names;
}

static void free_names(char **names, int count)
{
    for (int i = 0; i < count; i++)
        free(names[i]);
    free(names);
}

static void fill_from_listing(FIND *find, FIND_DATA *data)
{
    const char *name = find->names[find->next++];
    char *path = malloc(strlen(find->folder) + strlen(name) + 2);
    strcat(strcat(strcpy(path, find->folder), "/"), name);
    fill_find_data(data, path, name);
    free(path);
}

/* "folder\*" lists the folder, "." and ".." included; any other name finds that one entry. */
intptr_t FindFirstFile(const WCHAR *pattern, FIND_DATA *data)
{
    char *windows_path = utf8_from_utf16(pattern);
    size_t len = strlen(windows_path);
    int listing = len > 0 && windows_path[len - 1] == '*';
    if (listing)
        windows_path[len - 1] = 0;
    char *path = map_path(windows_path);
    free(windows_path);
    FIND *find = calloc(1, sizeof *find);
    find->folder = path;
    if (listing) {
        find->names = list_folder(path, 0, &find->count);
        if (!find->names) {
            int code = errno == ENOENT ? ERROR_PATH_NOT_FOUND : win32_error(errno, path);
            free(find);
            done(code, path, NULL);
            return INVALID_HANDLE_VALUE;
        }
        fill_from_listing(find, data);
    } else {
        struct stat st;
        if (lstat(path, &st) != 0) {
            int code = win32_error(errno, path);
            free(find);
            done(code, path, NULL);
            return INVALID_HANDLE_VALUE;
        }
        const char *slash = strrchr(path, '/');
        fill_find_data(data, path, slash && slash[1] ? slash + 1 : path);
    }
    errno = 0;
    return (intptr_t)find;
}

BOOL FindNextFile(intptr_t handle, FIND_DATA *data)
{
    FIND *find = (FIND *)handle;
    if (!find->names || find->next >= find->count)
        return done(ERROR_NO_MORE_FILES, NULL, NULL);
    fill_from_listing(find, data);
    return done(0, NULL, NULL);
}

BOOL FindClose(intptr_t handle)
{
    if (handle == 0 || handle == INVALID_HANDLE_VALUE)
        return done(ERROR_INVALID_HANDLE, NULL, NULL);
    FIND *find = (FIND *)handle;
    if (find->names)
        free_names(find->names, find->count);
    return done(0, find->folder, (char *)find);
}

/* ---- Handles and times ---------------------------------------------------------------------- */

/* Opens an existing file, or a folder with FILE_FLAG_BACKUP_SEMANTICS; the handle keeps its path. */
intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *security,
    uint32_t disposition, uint32_t flags, void *template_file)
{
    char *path = map_path(name);
    struct stat st;
    int code = 0;
    if (stat(path, &st) != 0)
        code = win32_error(errno, path);
    else if (S_ISDIR(st.st_mode) && !(flags & FILE_FLAG_BACKUP_SEMANTICS))
        code = ERROR_ACCESS_DENIED;
    else if (!S_ISDIR(st.st_mode) && (access & GENERIC_WRITE) && is_read_only(&st))
        code = ERROR_ACCESS_DENIED;
    if (code != 0) {
        done(code, path, NULL);
        return INVALID_HANDLE_VALUE;
    }
    pthread_mutex_lock(&file_handle_lock);
    unsigned slot = file_handle_next++ % FILE_HANDLE_SLOTS;
    free(file_handles[slot]);
    file_handles[slot] = path;
    pthread_mutex_unlock(&file_handle_lock);
    errno = 0;
    return FILE_HANDLE_BASE + slot;
}

static char *handle_path(intptr_t handle)
{
    if (handle < FILE_HANDLE_BASE || handle >= FILE_HANDLE_BASE + FILE_HANDLE_SLOTS)
        return NULL;
    pthread_mutex_lock(&file_handle_lock);
    char *path = file_handles[handle - FILE_HANDLE_BASE];
    path = path ? strdup(path) : NULL;
    pthread_mutex_unlock(&file_handle_lock);
    return path;
}

BOOL CloseHandle(intptr_t handle)
{
    char *path = handle_path(handle);
    if (!path)
        return done(ERROR_INVALID_HANDLE, NULL, NULL);
    pthread_mutex_lock(&file_handle_lock);
    free(file_handles[handle - FILE_HANDLE_BASE]);
    file_handles[handle - FILE_HANDLE_BASE] = NULL;
    pthread_mutex_unlock(&file_handle_lock);
    return done(0, path, NULL);
}

static struct timespec from_filetime(const uint64_t *time)
{
    struct timespec t = { 0, UTIME_OMIT };
    if (time && *time) {
        uint64_t since_1970 = *time - FILETIME_1970;
        t.tv_sec = (time_t)(since_1970 / 10000000ULL);
        t.tv_nsec = (long)(since_1970 % 10000000ULL) * 100;
    }
    return t;
}

/* Sets the access and write times; a zero or missing time stays as it is. */
BOOL SetFileTime(intptr_t handle, const uint64_t *creation, const uint64_t *access, const uint64_t *write)
{
    char *path = handle_path(handle);
    if (!path)
        return done(ERROR_INVALID_HANDLE, NULL, NULL);
    struct timespec times[2] = { from_filetime(access), from_filetime(write) };
    if (utimensat(AT_FDCWD, path, times, 0) != 0)
        return done(win32_error(errno, path), path, NULL);
    return done(0, path, NULL);
}

BOOL SetFileAttributesW(const WCHAR *name, uint32_t attributes)
{
    char *path = map_wide_path(name);
    struct stat st;
    if (stat(path, &st) != 0)
        return done(win32_error(errno, path), path, NULL);
    mode_t mode = st.st_mode & 07777;
    mode = (attributes & FILE_ATTRIBUTE_READONLY) ? mode & ~0222 : mode | S_IWUSR;
    if (chmod(path, mode) != 0)
        return done(win32_error(errno, path), path, NULL);
    return done(0, path, NULL);
}

BOOL SetFileAttributes(const WCHAR *name, uint32_t attributes)
{
    return SetFileAttributesW(name, attributes);
}

/* ---- Files and folders ---------------------------------------------------------------------- */

BOOL CreateDirectory(const WCHAR *name, void *security)
{
    char *path = map_wide_path(name);
    if (mkdir(path, 0777) != 0)
        return done(win32_error(errno, path), path, NULL);
    return done(0, path, NULL);
}

/* As on Windows, a read-only folder isn't removed, and a link to a folder is removed itself. */
BOOL RemoveDirectory(const WCHAR *name)
{
    char *path = map_wide_path(name);
    struct stat st;
    if (lstat(path, &st) != 0)
        return done(win32_error(errno, path), path, NULL);
    if (S_ISLNK(st.st_mode) && stat(path, &st) == 0 && S_ISDIR(st.st_mode))
        return done(unlink(path) != 0 ? win32_error(errno, path) : 0, path, NULL);
    if (!S_ISDIR(st.st_mode))
        return done(ERROR_DIRECTORY, path, NULL);
    if (is_read_only(&st))
        return done(ERROR_ACCESS_DENIED, path, NULL);
    if (rmdir(path) != 0)
        return done(errno == EEXIST ? ERROR_DIR_NOT_EMPTY : win32_error(errno, path), path, NULL);
    return done(0, path, NULL);
}

/* As on Windows, neither a folder nor a read-only file is deleted. */
BOOL DeleteFile(const WCHAR *name)
{
    char *path = map_wide_path(name);
    struct stat st;
    if (lstat(path, &st) != 0)
        return done(win32_error(errno, path), path, NULL);
    if (S_ISDIR(st.st_mode) || is_read_only(&st))
        return done(ERROR_ACCESS_DENIED, path, NULL);
    if (unlink(path) != 0)
        return done(win32_error(errno, path), path, NULL);
    return done(0, path, NULL);
}

/* Moves a file or folder; an existing target makes it fail. */
BOOL MoveFile(const WCHAR *existing_name, const WCHAR *new_name)
{
    char *from = map_wide_path(existing_name);
    char *to = map_wide_path(new_name);
    struct stat st;
    if (lstat(from, &st) != 0)
        return done(win32_error(errno, from), from, to);
    if (lstat(to, &st) == 0)
        return done(ERROR_ALREADY_EXISTS, from, to);
    if (rename(from, to) != 0)
        return done(win32_error(errno, to), from, to);
    return done(0, from, to);
}

BOOL CreateHardLink(const WCHAR *new_name, const WCHAR *existing_name, void *security)
{
    char *link_path = map_wide_path(new_name);
    char *existing = map_wide_path(existing_name);
    struct stat st;
    if (lstat(existing, &st) != 0)
        return done(win32_error(errno, existing), link_path, existing);
    if (link(existing, link_path) != 0)
        return done(win32_error(errno, link_path), link_path, existing);
    return done(0, link_path, existing);
}

/* Copies the content, the permissions and the access and write times, as Windows does. After each
 * chunk the progress routine, when given, hears the running total; PROGRESS_CANCEL stops the copy
 * and removes the part that was written. */
static BOOL copy_file(char *from, char *to, int fail_if_exists, COPY_PROGRESS progress, void *data)
{
    struct stat st, target;
    int source = open(from, O_RDONLY);
    if (source < 0)
        return done(win32_error(errno, from), from, to);
    fstat(source, &st);
    int code = 0;
    if (S_ISDIR(st.st_mode))
        code = ERROR_ACCESS_DENIED;
    else if (lstat(to, &target) == 0)
        code = fail_if_exists ? ERROR_FILE_EXISTS
            : (S_ISDIR(target.st_mode) || is_read_only(&target)) ? ERROR_ACCESS_DENIED : 0;
    int output = code ? -1 : open(to, O_WRONLY | O_CREAT | O_TRUNC, 0600);
    if (!code && output < 0)
        code = win32_error(errno, to);
    if (code) {
        close(source);
        return done(code, from, to);
    }
    static const size_t chunk = 1 << 20;
    char *buffer = malloc(chunk);
    int64_t copied = 0;
    ssize_t n;
    while (!code && (n = read(source, buffer, chunk)) > 0) {
        for (ssize_t written = 0, w; !code && written < n; written += w)
            if ((w = write(output, buffer + written, n - written)) < 0)
                code = win32_error(errno, to);
        copied += n;
        if (!code && progress && progress(st.st_size, copied, st.st_size, copied, 1,
                CALLBACK_CHUNK_FINISHED, NULL, NULL, data) == PROGRESS_CANCEL)
            code = ERROR_REQUEST_ABORTED;
    }
    free(buffer);
    if (!code) {
        struct timespec times[2] = { st.st_atim, st.st_mtim };
        fchmod(output, st.st_mode & 07777);
        futimens(output, times);
    }
    close(source);
    close(output);
    if (code)
        unlink(to);
    return done(code, from, to);
}

BOOL CopyFile(const WCHAR *existing_name, const WCHAR *new_name, BOOL fail_if_exists)
{
    return copy_file(map_wide_path(existing_name), map_wide_path(new_name), fail_if_exists, NULL, NULL);
}

BOOL CopyFileEx(const WCHAR *existing_name, const WCHAR *new_name, COPY_PROGRESS progress, void *data,
    BOOL cancel, uint32_t flags)
{
    return copy_file(map_wide_path(existing_name), map_wide_path(new_name),
        flags & COPY_FILE_FAIL_IF_EXISTS, progress, data);
}

/* ---- Network -------------------------------------------------------------------------------- */

static int is_drive_letter(const char *name)
{
    return ((name[0] | 0x20) >= 'a' && (name[0] | 0x20) <= 'z') && name[1] == 0;
}

/* Lists the computers: level 100, SERVER_INFO_100 records in one buffer. */
int NetServerEnum(const char *server, int level, void **buffer, int max_length, int *read,
    int *total, int server_type, const char *domain, int *resume)
{
    int count = 0, computers = 0;
    size_t text = 0;
    char **names = list_folder(windows_root(), 1, &count);
    for (int i = 0; i < count; i++) {
        if (!is_drive_letter(names[i])) {
            names[computers++] = names[i];
            text += utf16_from_utf8(names[i], NULL);
        } else {
            free(names[i]);
        }
    }
    SERVER_INFO_100 *info = computers ? malloc(computers * sizeof *info + text * sizeof(WCHAR)) : NULL;
    WCHAR *next = (WCHAR *)(info + computers);
    for (int i = 0; i < computers; i++) {
        info[i].platform_id = 500;
        info[i].name = next;
        next += utf16_from_utf8(names[i], next);
    }
    if (names)
        free_names(names, computers);
    *buffer = info;
    *read = *total = computers;
    if (resume)
        *resume = 0;
    errno = 0;
    return 0;
}

/* Lists a computer's shares, its subfolders, as disk shares: level 1, SHARE_INFO_1 records. */
int NetShareEnum(const WCHAR *server, int level, void **buffer, uint32_t max_length, int *read,
    int *total, int *resume)
{
    char *name = utf8_from_utf16(server);
    const char *computer = name;
    while (*computer == '\\')
        computer++;
    const char *root = windows_root();
    char *folder = malloc(strlen(root) + strlen(computer) + 2);
    strcat(strcat(strcpy(folder, root), "/"), computer);
    free(name);
    int count = 0;
    char **shares = list_folder(match_case(folder), 1, &count);
    free(folder);
    if (!shares)
        return ERROR_BAD_NETPATH;
    size_t text = 1;
    for (int i = 0; i < count; i++)
        text += utf16_from_utf8(shares[i], NULL);
    SHARE_INFO_1 *info = malloc(count * sizeof *info + text * sizeof(WCHAR));
    WCHAR *next = (WCHAR *)(info + count);
    WCHAR *no_remark = next++;
    *no_remark = 0;
    for (int i = 0; i < count; i++) {
        info[i].netname = next;
        info[i].type = 0;
        info[i].remark = no_remark;
        next += utf16_from_utf8(shares[i], next);
    }
    free_names(shares, count);
    *buffer = info;
    *read = *total = count;
    *resume = 0;
    return 0;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}
