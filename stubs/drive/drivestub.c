/*
 * Stand-in for the tape drive library (tape_dev_get_win_ops) and the tape library changer library
 * (changer_dev_get_win_ops), built once and installed under both library names.
 *
 * The drives and cartridges are files of "key=value" lines in the stand-in state folder
 * ($LTFS_STANDIN_DIR, default /tmp/ltfs-standin), shared with the LTFS program and tool
 * stand-ins: drives/<host.bus.target.lun> (serial, vendor, model, firmware, device_name,
 * append_only, cartridge), cartridges/<barcode> (formatted, ...), and changer/<host.bus.target.lun>
 * for the library devices of the LE edition. Device names are dotted host.bus.target.lun.
 */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define RC_NEEDS_FORMAT   0x5101
#define RC_NO_MEDIUM      0x5102
#define RC_NOT_SUPPORTED  0x5104

#define MAX_ENTRIES 32
#define MAX_TEXT    1024

struct entries {
    int count;
    char key[MAX_ENTRIES][64];
    char value[MAX_ENTRIES][MAX_TEXT];
};

/* The record the callers marshal: 92 bytes with the int aligned to 4. */
struct slmain_device_info {
    char supported;
    char deviceName[16 + 1];
    char modelName[16 + 1];
    char vendorName[8 + 1];
    int internalDeviceNum;
    char firmVersion[8 + 1];
    char serialNumber[32 + 1];
};

struct cc_changer_info_win {
    char name[1023 + 1];
    char model[16 + 1];
    char serial_number[32 + 1];
    char firmware_version[8 + 1];
};

static void state_path(char *path, size_t size, const char *kind, const char *name)
{
    const char *dir = getenv("LTFS_STANDIN_DIR");
    snprintf(path, size, "%s/%s/%s", (dir != NULL && *dir != '\0') ? dir : "/tmp/ltfs-standin", kind, name);
}

/* Reads a state file; 0 when it does not exist. A later line overrides an earlier one. */
static int read_entries(const char *kind, const char *name, struct entries *e)
{
    char path[4096], line[MAX_TEXT + 64];
    FILE *f;

    e->count = 0;
    if (name == NULL || *name == '\0' || strchr(name, '/') != NULL)
        return 0;
    state_path(path, sizeof(path), kind, name);
    if ((f = fopen(path, "r")) == NULL)
        return 0;
    while (fgets(line, sizeof(line), f) != NULL) {
        char *eq = strchr(line, '='), *end;
        int i;
        if (eq == NULL)
            continue;
        *eq = '\0';
        if ((end = strpbrk(eq + 1, "\r\n")) != NULL)
            *end = '\0';
        for (i = 0; i < e->count && strcmp(e->key[i], line) != 0; i++)
            ;
        if (i == MAX_ENTRIES)
            continue;
        snprintf(e->key[i], sizeof(e->key[i]), "%s", line);
        snprintf(e->value[i], sizeof(e->value[i]), "%s", eq + 1);
        if (i == e->count)
            e->count++;
    }
    fclose(f);
    return 1;
}

static const char *get(const struct entries *e, const char *key)
{
    for (int i = 0; i < e->count; i++)
        if (strcmp(e->key[i], key) == 0)
            return e->value[i];
    return "";
}

/* Sets one value and rewrites the file through a temporary file. */
static int set_entry(const char *kind, const char *name, const char *key, const char *value)
{
    struct entries e;
    char path[4096], temp[4200];
    FILE *f;

    if (!read_entries(kind, name, &e))
        return 0;
    state_path(path, sizeof(path), kind, name);
    snprintf(temp, sizeof(temp), "%s.tmp", path);
    if ((f = fopen(temp, "w")) == NULL)
        return 0;
    for (int i = 0; i < e.count; i++)
        if (strcmp(e.key[i], key) != 0)
            fprintf(f, "%s=%s\n", e.key[i], e.value[i]);
    fprintf(f, "%s=%s\n", key, value);
    fclose(f);
    return rename(temp, path) == 0;
}

static void fill_info(const struct entries *e, struct slmain_device_info *info, int number)
{
    memset(info, 0, sizeof(*info));
    info->supported = 1;
    snprintf(info->deviceName, sizeof(info->deviceName), "%s", get(e, "device_name"));
    snprintf(info->modelName, sizeof(info->modelName), "%s", get(e, "model"));
    snprintf(info->vendorName, sizeof(info->vendorName), "%s", get(e, "vendor"));
    info->internalDeviceNum = number;
    snprintf(info->firmVersion, sizeof(info->firmVersion), "%s", get(e, "firmware"));
    snprintf(info->serialNumber, sizeof(info->serialNumber), "%s", get(e, "serial"));
}

/* ---- tape drive ---- */

static int tape_eject(const char *device)
{
    struct entries drive;
    if (!read_entries("drives", device, &drive))
        return RC_NOT_SUPPORTED;
    if (*get(&drive, "cartridge") == '\0')
        return RC_NO_MEDIUM;
    return set_entry("drives", device, "cartridge", "") ? 0 : -1;
}

static int tape_check(const char *device)
{
    struct entries drive, cartridge;
    if (!read_entries("drives", device, &drive))
        return RC_NOT_SUPPORTED;
    if (!read_entries("cartridges", get(&drive, "cartridge"), &cartridge))
        return RC_NO_MEDIUM;
    return strcmp(get(&cartridge, "formatted"), "1") == 0 ? 0 : RC_NEEDS_FORMAT;
}

static int tape_get_info(const char *device, struct slmain_device_info *info)
{
    struct entries drive;
    if (!read_entries("drives", device, &drive))
        return RC_NOT_SUPPORTED;
    fill_info(&drive, info, 0);
    return 0;
}

static int tape_get_append_only_mode(const char *device, int *enabled)
{
    struct entries drive;
    if (!read_entries("drives", device, &drive))
        return RC_NOT_SUPPORTED;
    *enabled = strcmp(get(&drive, "append_only"), "1") == 0;
    return 0;
}

static int tape_set_append_only_mode(const char *device, int enable)
{
    return set_entry("drives", device, "append_only", enable ? "1" : "0") ? 0 : RC_NOT_SUPPORTED;
}

/* The order Server/CLtfsDriverInterface.cs declares. */
static struct {
    int (*eject)(const char *);
    int (*check)(const char *);
    int (*get_info)(const char *, struct slmain_device_info *);
    void *tmp;
    int (*get_append_only_mode)(const char *, int *);
    int (*set_append_only_mode)(const char *, int);
} tape_ops = { tape_eject, tape_check, tape_get_info, NULL, tape_get_append_only_mode, tape_set_append_only_mode };

void *tape_dev_get_win_ops(void)
{
    return &tape_ops;
}

/* ---- tape library changer ---- */

static int compare_names(const void *a, const void *b)
{
    return strcmp((const char *)a, (const char *)b);
}

/* Fills up to count records and returns how many devices there are; negative on error. */
static int changer_get_device_list(struct cc_changer_info_win *list, int count)
{
    char path[4096], names[MAX_ENTRIES][256];
    struct dirent *d;
    int total = 0;
    DIR *dir;

    state_path(path, sizeof(path), "changer", "");
    if ((dir = opendir(path)) == NULL)
        return 0;
    while ((d = readdir(dir)) != NULL && total < MAX_ENTRIES)
        if (d->d_name[0] != '.' && strstr(d->d_name, ".tmp") == NULL)
            snprintf(names[total++], sizeof(names[0]), "%s", d->d_name);
    closedir(dir);
    qsort(names, (size_t)total, sizeof(names[0]), compare_names);

    for (int i = 0; i < total && i < count; i++) {
        struct entries e;
        if (!read_entries("changer", names[i], &e))
            return -1;
        memset(&list[i], 0, sizeof(list[i]));
        snprintf(list[i].name, sizeof(list[i].name), "%s", names[i]);
        snprintf(list[i].model, sizeof(list[i].model), "%s", get(&e, "model"));
        snprintf(list[i].serial_number, sizeof(list[i].serial_number), "%s", get(&e, "serial"));
        snprintf(list[i].firmware_version, sizeof(list[i].firmware_version), "%s", get(&e, "firmware"));
    }
    return total;
}

static int changer_get_info(const char *device, struct slmain_device_info *info)
{
    struct entries e;
    if (!read_entries("changer", device, &e))
        return RC_NOT_SUPPORTED;
    fill_info(&e, info, 0);
    return 0;
}

static int changer_get_info_items(const char *device, int *supported, char *device_name, char *model_name,
                                  char *vendor_name, char *firmware)
{
    struct slmain_device_info info;
    int rc = changer_get_info(device, &info);
    *supported = (rc == 0);
    if (rc == 0) {
        strcpy(device_name, info.deviceName);
        strcpy(model_name, info.modelName);
        strcpy(vendor_name, info.vendorName);
        strcpy(firmware, info.firmVersion);
    }
    return rc;
}

static struct {
    int (*get_device_list)(struct cc_changer_info_win *, int);
    int (*get_info)(const char *, struct slmain_device_info *);
    int (*get_info_items)(const char *, int *, char *, char *, char *, char *);
} changer_ops = { changer_get_device_list, changer_get_info, changer_get_info_items };

void *changer_dev_get_win_ops(void)
{
    return &changer_ops;
}
