/*
 * Stand-in for the agent's side of the connection (ke4cpcidll.dll), built to libke4cpcidll.so.
 * The agent is a host program and is not rebuilt: this reads one request a line from standard
 * input and prints what the provider sends on standard output.
 *   <group> [subnode]   collect the rows of a registered attribute group
 *   task <text>         a task request with that action
 *   shutdown            end the provider
 * The end of input answers a non-zero code, as when the agent has gone.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define CP_SHUTDOWN 0
#define CP_COLLECTDATA 1
#define CP_TASKREQUEST 2
#define CP_OK 0
#define CP_PORT_NOT_SET -1
#define CP_SOCKET_OPEN_FAILED -2
#define MAX_GROUPS 128

/* the layout of SiemensCPCI.Request */
typedef struct {
    int *handle;
    int reqType;
    char *id;
    char *requestStartedID;
    void *requestInfoHead;
    char *action;
    int shuttingDown;
    char *subnode;
} Request;

static int port = -1;
static int ngroups;
static char *group_names[MAX_GROUPS];
static void *group_handles[MAX_GROUPS];
static int next_id;
static int rows;

void cpdll_setPort(int p)
{
    port = p;
}

int cpdll_OpenConnection(void)
{
    if (port == -1)
        return CP_PORT_NOT_SET;
    printf("connected on port %d\n", port);
    fflush(stdout);
    return CP_OK;
}

int cpdll_CloseConnection(void)
{
    printf("connection closed\n");
    fflush(stdout);
    return CP_OK;
}

int cpdll_RegisterAttrGroup(const char *attrGroup, int version, void *handle)
{
    (void)version;
    if (ngroups == MAX_GROUPS)
        return -10;
    group_names[ngroups] = strdup(attrGroup);
    group_handles[ngroups++] = handle;
    return CP_OK;
}

int cpdll_RegistrationComplete(void)
{
    printf("registered %d attribute groups\n", ngroups);
    fflush(stdout);
    return CP_OK;
}

int cpdll_WaitForRequest(Request **req)
{
    char line[1024], id[16], *arg;
    int i;
    while (fgets(line, sizeof line, stdin) != NULL) {
        line[strcspn(line, "\r\n")] = '\0';
        arg = strchr(line, ' ');
        if (arg != NULL)
            *arg++ = '\0';
        *req = calloc(1, sizeof(Request));
        snprintf(id, sizeof id, "%d", ++next_id);
        (*req)->id = strdup(id);
        if (strcmp(line, "shutdown") == 0) {
            (*req)->reqType = CP_SHUTDOWN;
            (*req)->shuttingDown = 1;
            return CP_OK;
        }
        if (strcmp(line, "task") == 0) {
            (*req)->reqType = CP_TASKREQUEST;
            (*req)->action = strdup(arg ? arg : "");
            return CP_OK;
        }
        for (i = 0; i < ngroups && strcmp(group_names[i], line) != 0; i++)
            ;
        if (i < ngroups) {
            (*req)->reqType = CP_COLLECTDATA;
            (*req)->handle = group_handles[i];
            (*req)->subnode = arg ? strdup(arg) : NULL;
            return CP_OK;
        }
        free((*req)->id);
        free(*req);
        printf("attribute group <%s> is not registered\n", line);
        fflush(stdout);
    }
    *req = NULL;
    return CP_SOCKET_OPEN_FAILED;
}

/* a UTF-16 string printed as UTF-8 */
static void print_utf16(const unsigned short *s)
{
    unsigned long c;
    for (; s != NULL && *s; s++) {
        c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80)
            putchar((int)c);
        else if (c < 0x800)
            printf("%c%c", (int)(0xC0 | c >> 6), (int)(0x80 | (c & 0x3F)));
        else if (c < 0x10000)
            printf("%c%c%c", (int)(0xE0 | c >> 12), (int)(0x80 | (c >> 6 & 0x3F)), (int)(0x80 | (c & 0x3F)));
        else
            printf("%c%c%c%c", (int)(0xF0 | c >> 18), (int)(0x80 | (c >> 12 & 0x3F)), (int)(0x80 | (c >> 6 & 0x3F)), (int)(0x80 | (c & 0x3F)));
    }
}

/* the provider's strings are UTF-16 here: that import is CharSet.Unicode */
int cpdll_SetAttributeValues(const unsigned short **attrValue, int arrayLen, const unsigned short *id)
{
    int i;
    printf("row ");
    print_utf16(id);
    printf(":");
    for (i = 0; i < arrayLen; i++) {
        printf(i == 0 ? " " : " | ");
        print_utf16(attrValue[i]);
    }
    putchar('\n');
    fflush(stdout);
    rows++;
    return CP_OK;
}

int cpdll_SendData(const char *id)
{
    printf("end of data %s: %d rows\n", id, rows);
    fflush(stdout);
    rows = 0;
    return CP_OK;
}

int cpdll_SendTaskRC(int rc, const char *id)
{
    printf("task %s: rc %d\n", id, rc);
    fflush(stdout);
    return CP_OK;
}

void cpdll_FreeRequest(Request *req)
{
    if (req == NULL)
        return;
    free(req->id);
    free(req->action);
    free(req->subnode);
    free(req);
}
