/* Stand-in for D&R's airlite.dll together with the Airlite console behind it,
   so that DRAirlite.cs runs where neither is to be had. Each handle keeps its
   own console state in memory; nothing is sent or received over UDP.
   Built by airlite.targets into airlite.dll.so. */
#include <stdio.h>
#include <stdlib.h>

typedef struct { int id; int type; void *data; } CALLBACKDATA;
typedef struct { int major, minor, build, revision; } VERSION;
typedef void (*AIRLITE_CB)(CALLBACKDATA *cbd, void *user);

enum { REPLY = 0, EVENT = 1 };
enum { DEACTIVATE = 0, ACTIVATE = 1, TOGGLE = 2 };
enum { FIRMWARE = 0, CTRL_SWITCH_REQ = 32, CTRL_LED = 32, CTRL_LED_BLINK = 33, CTRL_SWITCH = 34,
       CONFIG_FIRST = 64, CONFIG_LAST = 77, STATE_FIRST = 96, STATE_LAST = 111 };
/* the STATE_* blocks, numbered from STATE_FIRST */
enum { STATE_ON, STATE_CUE, STATE_FADER, STATE_AUTO_CUE, STATE_SRC_SEL, STATE_NON_STOP,
       STATE_MIC_ON, STATE_GPO, STATE_ON_AIR, STATE_SILENCE_DETECTION, STATE_MODULE,
       STATE_CRM_MUTE, STATE_TRACK, STATE_COMM, STATE_COUGH, STATE_VT, STATES };
enum { ALL = 255, CTRLS = 16, MAX_ENTRIES = 11 };

static const int entries[STATES] = { 8, 11, 8, 2, 8, 1, 1, 2, 2, 1, 8, 1, 8, 3, 3, 8 };
static const VERSION library_version = { 1, 0, 0, 0 };
static const VERSION firmware_version = { 2, 1, 0, 0 };
static const int config_block[MAX_ENTRIES];

typedef struct {
    int state[STATES][MAX_ENTRIES];
    unsigned short switches;
    int led[CTRLS][3]; /* colour on, colour off, blink speed */
    AIRLITE_CB callback;
    void *user;
    const char *error;
} AIRLITE;

/* the reason of a failed open or of a call with no handle */
static const char *no_handle_error;

static int fail(AIRLITE *h, const char *reason)
{
    if (h)
        h->error = reason;
    else
        no_handle_error = reason;
    return -1;
}

static int notify(AIRLITE *h, int id, int type, const void *data)
{
    CALLBACKDATA cbd;
    cbd.id = id;
    cbd.type = type;
    cbd.data = (void *)data;
    h->error = NULL;
    if (h->callback)
        h->callback(&cbd, h->user);
    return 0;
}

static int update(AIRLITE *h, int block, int index, int value, int toggle)
{
    int i, *entry;
    if (index != ALL && (index < 0 || index >= entries[block]))
        return fail(h, "invalid module");
    entry = h->state[block];
    for (i = 0; i < entries[block]; i++)
        if (index == ALL || index == i)
            entry[i] = toggle ? !entry[i] : value;
    return notify(h, STATE_FIRST + block, EVENT, entry);
}

static int remote(AIRLITE *h, int block, int index, int action)
{
    if (!h)
        return fail(h, "invalid handle");
    if (action < DEACTIVATE || action > TOGGLE)
        return fail(h, "invalid action");
    return update(h, block, index, action, action == TOGGLE);
}

static int led(AIRLITE *h, int ctrl, int on, int off, int speed, int reply)
{
    int i;
    if (!h)
        return fail(h, "invalid handle");
    if (ctrl != ALL && (ctrl < 0 || ctrl >= CTRLS))
        return fail(h, "invalid control");
    if (on < 0 || on > 2 || off < 0 || off > 2)
        return fail(h, "invalid colour");
    if (speed < 0 || speed > 2)
        return fail(h, "invalid speed");
    for (i = 0; i < CTRLS; i++)
        if (ctrl == ALL || ctrl == i) {
            h->led[i][0] = on;
            h->led[i][1] = off;
            h->led[i][2] = speed;
        }
    return notify(h, reply, REPLY, NULL);
}

AIRLITE *airlite_open(const char *remotehost, unsigned short udp_recv_port, unsigned short udp_send_port)
{
    AIRLITE *h;
    (void)udp_recv_port;
    (void)udp_send_port;
    if (!remotehost || !*remotehost) {
        fail(NULL, "invalid host");
        return NULL;
    }
    h = calloc(1, sizeof *h);
    no_handle_error = NULL;
    return h;
}

int airlite_close(AIRLITE *h)
{
    if (!h)
        return fail(h, "invalid handle");
    free(h);
    return 0;
}

int airlite_register_callback(AIRLITE *h, AIRLITE_CB callback, void *user)
{
    if (!h)
        return fail(h, "invalid handle");
    h->callback = callback;
    h->user = user;
    h->error = NULL;
    return 0;
}

int airlite_unregister_callback(AIRLITE *h)
{
    return airlite_register_callback(h, NULL, NULL);
}

int airlite_request(AIRLITE *h, int request)
{
    if (!h)
        return fail(h, "invalid handle");
    if (request == FIRMWARE)
        return notify(h, FIRMWARE, REPLY, &firmware_version);
    if (request == CTRL_SWITCH_REQ)
        return notify(h, CTRL_SWITCH, REPLY, &h->switches);
    if (request >= CONFIG_FIRST && request <= CONFIG_LAST)
        return notify(h, request, REPLY, config_block);
    if (request >= STATE_FIRST && request <= STATE_LAST)
        return notify(h, request, REPLY, h->state[request - STATE_FIRST]);
    return fail(h, "unknown request");
}

int airlite_ctrl_led(AIRLITE *h, int id, int color)
{
    return led(h, id, color, color, 0, CTRL_LED);
}

int airlite_ctrl_led_blink(AIRLITE *h, int id, int color_on, int color_off, int speed)
{
    return led(h, id, color_on, color_off, speed, CTRL_LED_BLINK);
}

int airlite_remote_on(AIRLITE *h, int module, int action)
{
    return remote(h, STATE_ON, module, action);
}

int airlite_remote_cue(AIRLITE *h, int cue, int action)
{
    return remote(h, STATE_CUE, cue, action);
}

int airlite_remote_cue_reset(AIRLITE *h)
{
    return remote(h, STATE_CUE, ALL, DEACTIVATE);
}

int airlite_remote_auto_cue_announcer(AIRLITE *h, int action)
{
    return remote(h, STATE_AUTO_CUE, 1, action);
}

int airlite_remote_auto_cue_crm(AIRLITE *h, int action)
{
    return remote(h, STATE_AUTO_CUE, 0, action);
}

int airlite_remote_non_stop(AIRLITE *h, int action)
{
    return remote(h, STATE_NON_STOP, 0, action);
}

int airlite_remote_comm(AIRLITE *h, int module, int action)
{
    return remote(h, STATE_COMM, module, action);
}

int airlite_remote_cough(AIRLITE *h, int module, int action)
{
    return remote(h, STATE_COUGH, module, action);
}

int airlite_remote_vt(AIRLITE *h, int module, int action)
{
    return remote(h, STATE_VT, module, action);
}

int airlite_track_state(AIRLITE *h, int module, int state)
{
    if (!h)
        return fail(h, "invalid handle");
    if (state < 0 || state > 2)
        return fail(h, "invalid track state");
    return update(h, STATE_TRACK, module, state, 0);
}

const char *airlite_get_last_error(AIRLITE *h)
{
    return h ? h->error : no_handle_error;
}

const char *airlite_library_version(VERSION *version)
{
    static char text[48];
    if (!version)
        return NULL;
    *version = library_version;
    snprintf(text, sizeof text, "%d.%d.%d.%d", version->major, version->minor, version->build, version->revision);
    return text;
}
