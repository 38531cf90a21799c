/*
 * Stand-in for the Windows system libraries (kernel32, user32) on Linux, for the functions the
 * project's code imports, mapped in by the dllmap files beside the assemblies that import them.
 *
 * - LoadLibrary/GetProcAddress/FreeLibrary over dlopen/dlsym/dlclose; a Windows path that does not
 *   exist here (such as ltfs\libtape-scsilib.dll) resolves to <name>.so beside this library.
 * - Named pipes (message mode) are Unix-domain SOCK_SEQPACKET sockets and mailslots are
 *   SOCK_DGRAM sockets, both in the folder $LTFS_STANDIN_DIR/pipes (default /tmp/ltfs-standin).
 *   \\.\pipe\A\B becomes pipe.a.b there, \\.\mailslot\A\B becomes mailslot.a.b.
 * - Handles are entries of a table, never file descriptors, so that a SafeFileHandle that Mono
 *   releases cannot close an unrelated descriptor. A mailslot opened for writing is one shared
 *   entry per name, so writing a log line per call holds no descriptor.
 * - Functions the caller checks with GetLastWin32Error set errno to the Windows error code, which
 *   is what Mono reports.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <errno.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <sys/un.h>
#include <time.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND        2
#define ERROR_INVALID_HANDLE        6
#define ERROR_NOT_ENOUGH_MEMORY     8
#define ERROR_INVALID_PARAMETER     87
#define ERROR_BROKEN_PIPE           109
#define ERROR_SEM_TIMEOUT           121
#define ERROR_MOD_NOT_FOUND         126
#define ERROR_PROC_NOT_FOUND        127
#define ERROR_ALREADY_EXISTS        183
#define ERROR_FILENAME_EXCED_RANGE  206
#define ERROR_PIPE_BUSY             231
#define ERROR_NO_DATA               232

#define INVALID_HANDLE              ((intptr_t)-1)
#define HANDLE_BASE                 0x40000000
#define MAX_HANDLES                 1024
#define MAILSLOT_NO_MESSAGE         0xFFFFFFFFu
#define MAILSLOT_WAIT_FOREVER       -1

enum kind { FREE, PIPE, MAILSLOT_SERVER, MAILSLOT_CLIENT };

struct handle {
    enum kind kind;
    int fd;
    int read_timeout;
    int owns_path;          /* the server end removes its socket file when closed */
    ino_t ino;
    char path[sizeof(((struct sockaddr_un *)0)->sun_path)];
};

static struct handle handles[MAX_HANDLES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int mailslot_sender = -1;

static int fail(int code)
{
    errno = code;
    return 0;
}

/* The socket path of a pipe or mailslot name, or 0 with errno set. */
static int socket_path(const char *name, char *path, size_t size)
{
    static const char pipe_prefix[] = "\\\\.\\pipe\\", slot_prefix[] = "\\\\.\\mailslot\\";
    const char *dir = getenv("LTFS_STANDIN_DIR"), *rest, *kind;
    char folder[sizeof(((struct sockaddr_un *)0)->sun_path)];

    if (name == NULL)
        return fail(ERROR_INVALID_PARAMETER);
    if (strncasecmp(name, pipe_prefix, sizeof(pipe_prefix) - 1) == 0) {
        kind = "pipe";
        rest = name + sizeof(pipe_prefix) - 1;
    } else if (strncasecmp(name, slot_prefix, sizeof(slot_prefix) - 1) == 0) {
        kind = "mailslot";
        rest = name + sizeof(slot_prefix) - 1;
    } else {
        return fail(ERROR_FILE_NOT_FOUND);
    }
    if (dir == NULL || *dir == '\0')
        dir = "/tmp/ltfs-standin";
    mkdir(dir, 0777);
    if ((size_t)snprintf(folder, sizeof(folder), "%s/pipes", dir) >= sizeof(folder))
        return fail(ERROR_FILENAME_EXCED_RANGE);
    mkdir(folder, 0777);
    if ((size_t)snprintf(path, size, "%s/%s.%s", folder, kind, rest) >= size)
        return fail(ERROR_FILENAME_EXCED_RANGE);
    for (char *p = path + strlen(folder) + 1; *p; p++)
        *p = (*p == '\\' || *p == '/') ? '.' : (char)tolower((unsigned char)*p);
    return 1;
}

static void socket_address(const char *path, struct sockaddr_un *addr)
{
    memset(addr, 0, sizeof(*addr));
    addr->sun_family = AF_UNIX;
    strncpy(addr->sun_path, path, sizeof(addr->sun_path) - 1);
}

/* True when a socket is listening on the path (flag __SO_ACCEPTCON in /proc/net/unix), where it
   shows under the temporary name it was bound to (see bind_server). */
static int is_listening(const char *path)
{
    FILE *f = fopen("/proc/net/unix", "r");
    char line[512];
    int found = 0;

    if (f == NULL)
        return 0;
    while (!found && fgets(line, sizeof(line), f) != NULL) {
        unsigned long flags;
        char sock_path[256] = "";
        if (sscanf(line, "%*s %*s %*s %lx %*s %*s %*s %255s", &flags, sock_path) == 2)
            found = (flags & 0x10000) && strncmp(sock_path, path, strlen(path)) == 0
                    && (sock_path[strlen(path)] == '\0' || sock_path[strlen(path)] == '~');
    }
    fclose(f);
    return found;
}

static intptr_t new_handle(enum kind kind, int fd, const char *path)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HANDLES; i++) {
        if (handles[i].kind == FREE) {
            handles[i].kind = kind;
            handles[i].fd = fd;
            handles[i].read_timeout = MAILSLOT_WAIT_FOREVER;
            handles[i].owns_path = 0;
            strncpy(handles[i].path, path, sizeof(handles[i].path) - 1);
            handles[i].path[sizeof(handles[i].path) - 1] = '\0';
            pthread_mutex_unlock(&lock);
            return HANDLE_BASE + i;
        }
    }
    pthread_mutex_unlock(&lock);
    if (fd >= 0)
        close(fd);
    errno = ERROR_NOT_ENOUGH_MEMORY;
    return INVALID_HANDLE;
}

static struct handle *get_handle(intptr_t h)
{
    intptr_t i = h - HANDLE_BASE;
    if (i < 0 || i >= MAX_HANDLES || handles[i].kind == FREE)
        return NULL;
    return &handles[i];
}

/*
 * A server socket under its path. It is bound under a temporary name beside the path and renamed
 * over it, so a stale socket file left by a finished or dead server is replaced without the name
 * ever going missing for a client, as a Windows pipe name stays while its server has an instance.
 */
static int bind_server(int type, const char *path, ino_t *ino)
{
    static int count;
    struct sockaddr_un addr;
    struct stat st;
    char temp[sizeof(addr.sun_path)];
    int fd;

    if (stat(path, &st) == 0) {
        int probe = socket(AF_UNIX, type | SOCK_CLOEXEC, 0), alive;
        socket_address(path, &addr);
        alive = (type == SOCK_DGRAM) ? connect(probe, (struct sockaddr *)&addr, sizeof(addr)) == 0 : is_listening(path);
        close(probe);
        if (alive) {
            errno = (type == SOCK_DGRAM) ? ERROR_ALREADY_EXISTS : ERROR_PIPE_BUSY;
            return -1;
        }
    }
    if ((size_t)snprintf(temp, sizeof(temp), "%s~%d.%d", path, (int)getpid(), __sync_fetch_and_add(&count, 1)) >= sizeof(temp)) {
        errno = ERROR_FILENAME_EXCED_RANGE;
        return -1;
    }
    if ((fd = socket(AF_UNIX, type | SOCK_CLOEXEC, 0)) < 0)
        return -1;
    socket_address(temp, &addr);
    if (bind(fd, (struct sockaddr *)&addr, sizeof(addr)) != 0
        || (type == SOCK_SEQPACKET && listen(fd, 8) != 0) || rename(temp, path) != 0) {
        unlink(temp);
        close(fd);
        errno = ERROR_PIPE_BUSY;
        return -1;
    }
    *ino = (stat(path, &st) == 0) ? st.st_ino : 0;
    return fd;
}

static intptr_t new_server_handle(enum kind kind, int type, const char *name)
{
    char path[sizeof(((struct sockaddr_un *)0)->sun_path)];
    ino_t ino;
    int fd;
    intptr_t h;

    if (!socket_path(name, path, sizeof(path)))
        return INVALID_HANDLE;
    if ((fd = bind_server(type, path, &ino)) < 0)
        return INVALID_HANDLE;
    if ((h = new_handle(kind, fd, path)) != INVALID_HANDLE) {
        get_handle(h)->owns_path = 1;
        get_handle(h)->ino = ino;
    }
    return h;
}

/* ---- libraries ---- */

void *LoadLibrary(const char *file_name)
{
    char path[4096], *p, *base, *dot;
    Dl_info self;
    void *lib;

    if (file_name == NULL)
        return NULL;
    snprintf(path, sizeof(path), "%s", file_name);
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    if (access(path, F_OK) == 0)
        return dlopen(path, RTLD_NOW);

    base = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
    if ((dot = strrchr(base, '.')) != NULL && strcasecmp(dot, ".dll") == 0)
        *dot = '\0';
    if (dladdr((void *)LoadLibrary, &self) != 0 && self.dli_fname != NULL) {
        char dir[4096], stand_in[4096];
        snprintf(dir, sizeof(dir), "%s", self.dli_fname);
        *(strrchr(dir, '/') ? strrchr(dir, '/') : dir) = '\0';
        snprintf(stand_in, sizeof(stand_in), "%s/%s.so", *dir ? dir : ".", base);
        if ((lib = dlopen(stand_in, RTLD_NOW)) != NULL)
            return lib;
    }
    errno = ERROR_MOD_NOT_FOUND;
    return NULL;
}

void *GetProcAddress(void *module, const char *proc_name)
{
    void *proc = (module != NULL && proc_name != NULL) ? dlsym(module, proc_name) : NULL;
    if (proc == NULL)
        errno = ERROR_PROC_NOT_FOUND;
    return proc;
}

int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}

/* ---- time and messages ---- */

struct systemtime {
    uint16_t year, month, day_of_week, day, hour, minute, second, milliseconds;
};

void GetLocalTime(struct systemtime *st)
{
    struct timeval tv;
    struct tm tm;

    gettimeofday(&tv, NULL);
    localtime_r(&tv.tv_sec, &tm);
    st->year = (uint16_t)(tm.tm_year + 1900);
    st->month = (uint16_t)(tm.tm_mon + 1);
    st->day_of_week = (uint16_t)tm.tm_wday;
    st->day = (uint16_t)tm.tm_mday;
    st->hour = (uint16_t)tm.tm_hour;
    st->minute = (uint16_t)tm.tm_min;
    st->second = (uint16_t)tm.tm_sec;
    st->milliseconds = (uint16_t)(tv.tv_usec / 1000);
}

uint32_t FormatMessage(uint32_t flags, void *source, uint32_t message_id, uint32_t language_id,
                       char *buffer, int size, void *arguments)
{
    static const struct { uint32_t id; const char *text; } texts[] = {
        { 0, "The operation completed successfully." },
        { ERROR_FILE_NOT_FOUND, "The system cannot find the file specified." },
        { ERROR_INVALID_HANDLE, "The handle is invalid." },
        { ERROR_NOT_ENOUGH_MEMORY, "Not enough memory resources are available to process this command." },
        { ERROR_INVALID_PARAMETER, "The parameter is incorrect." },
        { ERROR_BROKEN_PIPE, "The pipe has been ended." },
        { ERROR_SEM_TIMEOUT, "The semaphore timeout period has expired." },
        { ERROR_MOD_NOT_FOUND, "The specified module could not be found." },
        { ERROR_PROC_NOT_FOUND, "The specified procedure could not be found." },
        { ERROR_ALREADY_EXISTS, "Cannot create a file when that file already exists." },
        { ERROR_FILENAME_EXCED_RANGE, "The filename or extension is too long." },
        { ERROR_PIPE_BUSY, "All pipe instances are busy." },
        { ERROR_NO_DATA, "The pipe is being closed." },
    };
    (void)flags; (void)source; (void)language_id; (void)arguments;

    for (size_t i = 0; i < sizeof(texts) / sizeof(texts[0]); i++) {
        if (texts[i].id == message_id && buffer != NULL && size > 0) {
            snprintf(buffer, (size_t)size, "%s", texts[i].text);
            return (uint32_t)strlen(buffer);
        }
    }
    if (buffer != NULL && size > 0)
        *buffer = '\0';
    return 0;
}

/* This machine has no DOS devices: the list of all names is empty and no name resolves. */
int QueryDosDevice(const char *device_name, char *target_path, int max)
{
    if (device_name != NULL)
        return fail(ERROR_FILE_NOT_FOUND);
    if (target_path == NULL || max < 2)
        return fail(ERROR_INVALID_PARAMETER);
    target_path[0] = target_path[1] = '\0';
    return 2;
}

/* ---- named pipes ---- */

intptr_t CreateNamedPipe(const char *name, uint32_t open_mode, uint32_t pipe_mode, uint32_t max_instances,
                         uint32_t out_buffer, uint32_t in_buffer, uint32_t timeout, void *security)
{
    (void)open_mode; (void)pipe_mode; (void)max_instances; (void)out_buffer; (void)in_buffer;
    (void)timeout; (void)security;
    return new_server_handle(PIPE, SOCK_SEQPACKET, name);
}

/* Waits for a client; the instance then serves that client only, like a one-instance pipe. */
int ConnectNamedPipe(intptr_t h, void *overlapped)
{
    struct handle *e = get_handle(h);
    int client;
    (void)overlapped;

    if (e == NULL || e->kind != PIPE)
        return fail(ERROR_INVALID_HANDLE);
    do {
        client = accept4(e->fd, NULL, NULL, SOCK_CLOEXEC);
    } while (client < 0 && errno == EINTR);
    if (client < 0)
        return fail(ERROR_BROKEN_PIPE);
    close(e->fd);
    e->fd = client;
    return 1;
}

/* False at once when no server has created the pipe; else waits until an instance listens. */
int WaitNamedPipe(const char *name, uint32_t timeout)
{
    char path[sizeof(((struct sockaddr_un *)0)->sun_path)];
    struct stat st;
    long waited = 0, limit = (timeout == 0) ? 50 : (long)timeout;

    if (!socket_path(name, path, sizeof(path)))
        return 0;
    for (;;) {
        if (stat(path, &st) != 0)
            return fail(ERROR_FILE_NOT_FOUND);
        if (is_listening(path))
            return 1;
        if (timeout != 0xFFFFFFFFu && waited >= limit)
            return fail(ERROR_SEM_TIMEOUT);
        usleep(10000);
        waited += 10;
    }
}

/* Every pipe here keeps message boundaries, so the requested read mode is already in effect. */
int SetNamedPipeHandleState(intptr_t h, uint32_t *mode, void *max_collection, void *collect_timeout)
{
    (void)mode; (void)max_collection; (void)collect_timeout;
    return get_handle(h) != NULL ? 1 : fail(ERROR_INVALID_HANDLE);
}

/* ---- mailslots ---- */

intptr_t CreateMailslot(const char *name, uint32_t max_message_size, int read_timeout, int security)
{
    intptr_t h = new_server_handle(MAILSLOT_SERVER, SOCK_DGRAM, name);
    (void)max_message_size; (void)security;
    if (h != INVALID_HANDLE)
        get_handle(h)->read_timeout = read_timeout;
    return h;
}

int GetMailslotInfo(intptr_t h, uint32_t *max_message_size, uint32_t *next_size, uint32_t *message_count,
                    uint32_t *read_timeout)
{
    struct handle *e = get_handle(h);
    ssize_t size;

    if (e == NULL || e->kind != MAILSLOT_SERVER)
        return fail(ERROR_INVALID_HANDLE);
    size = recv(e->fd, NULL, 0, MSG_PEEK | MSG_DONTWAIT | MSG_TRUNC);
    if (max_message_size != NULL)
        *max_message_size = 0;
    if (read_timeout != NULL)
        *read_timeout = (uint32_t)e->read_timeout;
    if (next_size != NULL)
        *next_size = (size >= 0) ? (uint32_t)size : MAILSLOT_NO_MESSAGE;
    if (message_count != NULL)
        *message_count = (size >= 0) ? 1 : 0;
    return 1;
}

/* ---- files: the client ends of pipes and mailslots ---- */

intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *security,
                    uint32_t disposition, uint32_t flags, void *template_file)
{
    char path[sizeof(((struct sockaddr_un *)0)->sun_path)];
    struct sockaddr_un addr;
    int fd, connected, err;
    (void)access; (void)share; (void)security; (void)disposition; (void)flags; (void)template_file;

    if (!socket_path(name, path, sizeof(path)))
        return INVALID_HANDLE;
    socket_address(path, &addr);

    if (strstr(path, "/pipes/mailslot.") != NULL) {
        /* The writing end needs a reader now; its writes go through one shared socket. */
        fd = socket(AF_UNIX, SOCK_DGRAM | SOCK_CLOEXEC, 0);
        connected = fd >= 0 && connect(fd, (struct sockaddr *)&addr, sizeof(addr)) == 0;
        if (fd >= 0)
            close(fd);
        if (!connected) {
            errno = ERROR_FILE_NOT_FOUND;
            return INVALID_HANDLE;
        }
        pthread_mutex_lock(&lock);
        for (int i = 0; i < MAX_HANDLES; i++) {
            if (handles[i].kind == MAILSLOT_CLIENT && strcmp(handles[i].path, path) == 0) {
                pthread_mutex_unlock(&lock);
                return HANDLE_BASE + i;
            }
        }
        pthread_mutex_unlock(&lock);
        return new_handle(MAILSLOT_CLIENT, -1, path);
    }

    fd = socket(AF_UNIX, SOCK_SEQPACKET | SOCK_CLOEXEC, 0);
    if (fd < 0) {
        errno = ERROR_NOT_ENOUGH_MEMORY;
        return INVALID_HANDLE;
    }
    if (connect(fd, (struct sockaddr *)&addr, sizeof(addr)) != 0) {
        err = (errno == ENOENT) ? ERROR_FILE_NOT_FOUND : ERROR_PIPE_BUSY;
        close(fd);
        errno = err;
        return INVALID_HANDLE;
    }
    return new_handle(PIPE, fd, path);
}

int ReadFile(intptr_t h, void *buffer, uint32_t to_read, uint32_t *read_count, void *overlapped)
{
    struct handle *e = get_handle(h);
    ssize_t n;
    (void)overlapped;

    if (read_count != NULL)
        *read_count = 0;
    if (e == NULL || e->kind == MAILSLOT_CLIENT)
        return fail(ERROR_INVALID_HANDLE);
    if (e->kind == MAILSLOT_SERVER && e->read_timeout != MAILSLOT_WAIT_FOREVER) {
        struct pollfd p = { e->fd, POLLIN, 0 };
        if (poll(&p, 1, e->read_timeout) <= 0)
            return fail(ERROR_SEM_TIMEOUT);
    }
    do {
        n = recv(e->fd, buffer, to_read, 0);
    } while (n < 0 && errno == EINTR);
    if (n < 0 || (n == 0 && e->kind == PIPE && to_read > 0))
        return fail(ERROR_BROKEN_PIPE);
    if (read_count != NULL)
        *read_count = (uint32_t)n;
    return 1;
}

int WriteFile(intptr_t h, const void *buffer, uint32_t to_write, uint32_t *written, void *overlapped)
{
    struct handle *e = get_handle(h);
    ssize_t n;
    (void)overlapped;

    if (written != NULL)
        *written = 0;
    if (e == NULL || e->kind == MAILSLOT_SERVER)
        return fail(ERROR_INVALID_HANDLE);
    if (e->kind == MAILSLOT_CLIENT) {
        struct sockaddr_un addr;
        pthread_mutex_lock(&lock);
        if (mailslot_sender < 0)
            mailslot_sender = socket(AF_UNIX, SOCK_DGRAM | SOCK_CLOEXEC, 0);
        pthread_mutex_unlock(&lock);
        socket_address(e->path, &addr);
        n = sendto(mailslot_sender, buffer, to_write, 0, (struct sockaddr *)&addr, sizeof(addr));
        if (n < 0)
            return fail(ERROR_FILE_NOT_FOUND);
    } else {
        n = send(e->fd, buffer, to_write, MSG_NOSIGNAL);
        if (n < 0)
            return fail(ERROR_NO_DATA);
    }
    if (written != NULL)
        *written = (uint32_t)n;
    return 1;
}

/* Messages reach the peer as they are written. */
int FlushFileBuffers(intptr_t h)
{
    return get_handle(h) != NULL ? 1 : fail(ERROR_INVALID_HANDLE);
}

int CloseHandle(intptr_t h)
{
    struct handle *e;
    struct stat st;

    pthread_mutex_lock(&lock);
    e = get_handle(h);
    if (e == NULL) {
        pthread_mutex_unlock(&lock);
        return fail(ERROR_INVALID_HANDLE);
    }
    if (e->kind != MAILSLOT_CLIENT) {
        close(e->fd);
        /* A reused inode number may already name the next instance's socket: one that listens stays. */
        if (e->owns_path && stat(e->path, &st) == 0 && st.st_ino == e->ino && !is_listening(e->path))
            unlink(e->path);
        e->kind = FREE;
    }
    pthread_mutex_unlock(&lock);
    return 1;
}

/* ---- user32: no windows exist for these calls to reach ---- */

intptr_t SendMessage(void *window, int message, intptr_t w_param, intptr_t l_param)
{
    (void)window; (void)message; (void)w_param; (void)l_param;
    return 0;
}

void *FindWindow(const char *class_name, const char *window_name)
{
    (void)class_name; (void)window_name;
    return NULL;
}
