/*
 * Stand-in for the native logging toolkit (ke4libcclog.dll), built to libke4libcclog.so.
 * Only the calls that CCLogger.cs makes: objects found by name that hold string properties,
 * read from the properties file as object.property=value lines, a level filter, and log lines
 * appended to the file named by the fileName of the logger's listener (or of the logger).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sys/stat.h>

#define MAX_OBJECTS 64
#define MAX_PROPS 32

typedef struct {
    char *name;
    int nprops;
    char *keys[MAX_PROPS];
    char *values[MAX_PROPS];
} Object;

static Object objects[MAX_OBJECTS];
static int nobjects;

static const char *level_names[] = { "ALL", "DEBUG_MAX", "DEBUG_MID", "DEBUG_MIN", "INFO", "WARN", "ERROR", "FATAL", "OFF" };
static const int level_values[] = { 0, 1000, 2000, 3000, 4000, 5000, 6000, 7000, 9999 };

/* a path with \ read as / */
static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

void *CCgGetObject(const char *objName, const char *className)
{
    int i;
    (void)className;
    if (objName == NULL)
        return NULL;
    for (i = 0; i < nobjects; i++)
        if (strcmp(objects[i].name, objName) == 0)
            return &objects[i];
    if (nobjects == MAX_OBJECTS)
        return NULL;
    objects[nobjects].name = strdup(objName);
    return &objects[nobjects++];
}

static const char *get_prop(Object *obj, const char *name)
{
    int i;
    for (i = 0; obj != NULL && i < obj->nprops; i++)
        if (strcmp(obj->keys[i], name) == 0)
            return obj->values[i];
    return NULL;
}

void *CCgSetObjProp(void *handle, const char *propName, const char *propValue)
{
    Object *obj = handle;
    int i;
    if (obj == NULL || propName == NULL)
        return obj;
    for (i = 0; i < obj->nprops && strcmp(obj->keys[i], propName) != 0; i++)
        ;
    if (i == MAX_PROPS)
        return obj;
    if (i == obj->nprops) {
        obj->keys[i] = strdup(propName);
        obj->nprops++;
    } else
        free(obj->values[i]);
    obj->values[i] = strdup(propValue ? propValue : "");
    return obj;
}

/* 1 when the properties file opens; its object.property=value lines are applied */
unsigned char CCgOpenToolkit(const char *propFile)
{
    char line[1024], *path, *eq, *dot, *end;
    FILE *f;
    if (propFile == NULL)
        return 0;
    path = unix_path(propFile);
    f = fopen(path, "r");
    free(path);
    if (f == NULL)
        return 0;
    while (fgets(line, sizeof line, f) != NULL) {
        end = line + strcspn(line, "\r\n");
        *end = '\0';
        eq = strchr(line, '=');
        if (line[0] == '#' || eq == NULL)
            continue;
        *eq = '\0';
        dot = strchr(line, '.');
        if (dot == NULL)
            continue;
        *dot = '\0';
        CCgSetObjProp(CCgGetObject(line, NULL), dot + 1, eq + 1);
    }
    fclose(f);
    return 1;
}

static int level_value(const char *name)
{
    size_t i;
    for (i = 0; name != NULL && i < sizeof level_values / sizeof level_values[0]; i++)
        if (strcmp(level_names[i], name) == 0)
            return level_values[i];
    return 0;
}

unsigned char CCgIsLoggable(void *logger, int level)
{
    if (logger == NULL)
        return 0;
    return level >= level_value(get_prop(logger, "level")) ? 1 : 0;
}

/* moves fileName to fileName.1, fileName.1 to fileName.2 ... up to fileName.maxFiles */
static void roll_over(const char *file, Object *handler, long adding)
{
    const char *maxFiles = get_prop(handler, "maxFiles"), *maxBytes = get_prop(handler, "maxFileBytes");
    char from[4096], to[4096];
    struct stat st;
    int i;
    if (maxFiles == NULL || maxBytes == NULL || atoi(maxFiles) < 1 || stat(file, &st) != 0
        || st.st_size + adding <= atol(maxBytes))
        return;
    for (i = atoi(maxFiles) - 1; i >= 1; i--) {
        snprintf(from, sizeof from, "%s.%d", file, i);
        snprintf(to, sizeof to, "%s.%d", file, i + 1);
        rename(from, to);
    }
    snprintf(to, sizeof to, "%s.1", file);
    rename(file, to);
}

static void log_line(void *logger, const char *level, const char *msg, const char *srcFile, const char *srcFunction)
{
    Object *handler = logger;
    const char *listener, *name;
    char stamp[32], *file;
    time_t now = time(NULL);
    long length;
    FILE *f;
    if (logger == NULL)
        return;
    listener = get_prop(logger, "listenerNames");
    if (listener != NULL)
        handler = CCgGetObject(listener, NULL);
    name = get_prop(handler, "fileName");
    if (name == NULL)
        return;
    file = unix_path(name);
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", localtime(&now));
    length = (long)(strlen(stamp) + strlen(level) + strlen(msg ? msg : "") + 3);
    if (srcFile != NULL)
        length += (long)(strlen(srcFile) + strlen(srcFunction ? srcFunction : "") + 4);
    roll_over(file, handler, length);
    f = fopen(file, "a");
    free(file);
    if (f == NULL)
        return;
    fprintf(f, "%s %s %s", stamp, level, msg ? msg : "");
    if (srcFile != NULL)
        fprintf(f, " (%s %s)", srcFile, srcFunction ? srcFunction : "");
    fputc('\n', f);
    fclose(f);
}

void CCgLogText(void *logger, const char *msg, void *props)
{
    (void)props;
    log_line(logger, "INFO", msg, NULL, NULL);
}

void CCgLogDebugMin(void *logger, const char *srcFile, const char *srcFunction, int srcLine, const char *msg, void *props)
{
    (void)srcLine;
    (void)props;
    log_line(logger, "DEBUG_MIN", msg, srcFile, srcFunction);
}

void CCgLogWarn(void *logger, const char *catalog, int msgSet, int msgKey, const char *msg, void *props)
{
    (void)catalog; (void)msgSet; (void)msgKey; (void)props;
    log_line(logger, "WARN", msg, NULL, NULL);
}

void CCgLogError(void *logger, const char *catalog, int msgSet, int msgKey, const char *msg, void *props)
{
    (void)catalog; (void)msgSet; (void)msgKey; (void)props;
    log_line(logger, "ERROR", msg, NULL, NULL);
}

void CCgLogFatal(void *logger, const char *catalog, int msgSet, int msgKey, const char *msg, void *props)
{
    (void)catalog; (void)msgSet; (void)msgKey; (void)props;
    log_line(logger, "FATAL", msg, NULL, NULL);
}
