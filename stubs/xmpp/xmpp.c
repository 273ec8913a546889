/* Stand-in for the native XMPP plug-in (libXMPP) that src/Assets/scripts/XMPP/XMPPBridge.cs loads with
 * [DllImport("XMPP")], together with the chat server behind it: an in-process server plus clients. Every client
 * connected in this process shares the same rooms, so a test can be the other player or the game's server.
 * The host name is never dialled; passwords are not checked. Callbacks never run inside the caller's call: state
 * changes at once, and the callbacks are queued, in order, for the library's own worker thread (as the real
 * plug-in calls back from its network thread). Strings handed in are copied.
 *
 * Exported as XMPPBridge imports them: xmppClientConnect, xmppClientSendMessage, xmppClientDisConnect,
 * xmppClientJoinRoom, xmppClientSendRoomMessage, xmppClientLeaveRoom.
 *
 * Extra exports for tests acting as the server:
 *   void xmppTestEndConnection(const char *identifier, int error);
 *       the server ends the connection: disConnectCallback(identifier, error) (e.g. 1 = ConnStreamError,
 *       "logged in on another device"); the client leaves its rooms (the others get memberLeaveCallback).
 *   void xmppTestReconnect(const char *identifier);
 *       reConnectingCallback then reConnectedCallback; the client keeps its rooms.
 *   void xmppTestKick(const char *roomname, const char *service, const char *nickname, const char *reason);
 *       beKickCallback(reason) to the kicked occupant, memberBeKickCallback(reason, nickname) to the others.
 *   void xmppTestReset(void);
 *       drops all clients, rooms and callbacks not yet made.
 */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define EXPORT __attribute__((visibility("default")))

enum { ConnUserDisconnected = 17, MsgChat = 0x01, AffMember = 2, AffOwner = 3, RoleParticipant = 2, RoleModerator = 3 };

typedef void (*IdCb)(const char *id);
typedef void (*IdIntCb)(const char *id, int error);
typedef void (*MessageCb)(const char *id, const char *message, const char *username, int type);
typedef void (*JoinCb)(const char *id, const char *room, const char *service, int affiliation, int role);
typedef void (*MemberJoinCb)(const char *id, const char *room, const char *service, const char *nick, int affiliation, int role);
typedef void (*RoomCb)(const char *id, const char *room, const char *service);
typedef void (*RoomStrCb)(const char *id, const char *room, const char *service, const char *s);
typedef void (*RoomStr2Cb)(const char *id, const char *room, const char *service, const char *s1, const char *s2);

typedef struct Client {
    char *identifier, *username;
    int connected;
    IdCb connectCb, reConnectingCb, reConnectedCb;
    IdIntCb disConnectCb;
    MessageCb messageCb;
    struct Client *next;
} Client;

/* One client in one room. `present` is 0 once the connection ended: the record stays so a later leave is answered. */
typedef struct Occupant {
    char *identifier, *roomname, *service, *nickname;
    int present, affiliation, role, order;
    JoinCb joinCb;
    MemberJoinCb memberJoinCb;
    RoomCb leaveCb;
    RoomStrCb memberLeaveCb, beKickCb;
    RoomStr2Cb memberBeKickCb;
    RoomStr2Cb messageCb; /* (id, room, service, nickname, message) */
    struct Occupant *next;
} Occupant;

enum Kind { K_ID, K_ID_INT, K_MESSAGE, K_JOIN, K_MEMBER_JOIN, K_ROOM, K_ROOM_STR, K_ROOM_STR2 };

typedef struct Event {
    int kind, i1, i2;
    void *fn;
    char *s[5];
    struct Event *next;
} Event;

typedef struct Queue {
    Event *head, *tail;
    int dead;
    pthread_cond_t cond;
} Queue;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Client *clients;
static Occupant *occupants;
static Queue *queue;
static int joinOrder;

static char *copy(const char *s) { return strdup(s ? s : ""); }

static void freeEvent(Event *e) {
    for (int i = 0; i < 5; i++) free(e->s[i]);
    free(e);
}

static void *worker(void *arg) {
    Queue *q = arg;
    pthread_mutex_lock(&lock);
    for (;;) {
        while (!q->head && !q->dead) pthread_cond_wait(&q->cond, &lock);
        if (q->dead) break;
        Event *e = q->head;
        q->head = e->next;
        if (!q->head) q->tail = NULL;
        pthread_mutex_unlock(&lock);
        char **s = e->s;
        switch (e->kind) {
        case K_ID: ((IdCb)e->fn)(s[0]); break;
        case K_ID_INT: ((IdIntCb)e->fn)(s[0], e->i1); break;
        case K_MESSAGE: ((MessageCb)e->fn)(s[0], s[1], s[2], e->i1); break;
        case K_JOIN: ((JoinCb)e->fn)(s[0], s[1], s[2], e->i1, e->i2); break;
        case K_MEMBER_JOIN: ((MemberJoinCb)e->fn)(s[0], s[1], s[2], s[3], e->i1, e->i2); break;
        case K_ROOM: ((RoomCb)e->fn)(s[0], s[1], s[2]); break;
        case K_ROOM_STR: ((RoomStrCb)e->fn)(s[0], s[1], s[2], s[3]); break;
        case K_ROOM_STR2: ((RoomStr2Cb)e->fn)(s[0], s[1], s[2], s[3], s[4]); break;
        }
        freeEvent(e);
        pthread_mutex_lock(&lock);
    }
    /* detached by xmppTestReset: its events were already dropped */
    pthread_mutex_unlock(&lock);
    pthread_cond_destroy(&q->cond);
    free(q);
    return NULL;
}

static void startWorker(void) {
    pthread_t t;
    queue = calloc(1, sizeof(Queue));
    pthread_cond_init(&queue->cond, NULL);
    pthread_create(&t, NULL, worker, queue);
    pthread_detach(t);
}

/* Queues a callback (lock held). Up to five strings, then two ints. */
static void post(int kind, void *fn, const char *s0, const char *s1, const char *s2, const char *s3, const char *s4,
                 int i1, int i2) {
    if (!fn) return;
    if (!queue) startWorker();
    Event *e = calloc(1, sizeof(Event));
    const char *s[5] = {s0, s1, s2, s3, s4};
    e->kind = kind;
    e->fn = fn;
    e->i1 = i1;
    e->i2 = i2;
    for (int i = 0; i < 5; i++) e->s[i] = s[i] ? strdup(s[i]) : NULL;
    if (queue->tail) queue->tail->next = e; else queue->head = e;
    queue->tail = e;
    pthread_cond_signal(&queue->cond);
}

static Client *findClient(const char *identifier) {
    for (Client *c = clients; c; c = c->next)
        if (!strcmp(c->identifier, identifier)) return c;
    return NULL;
}

static int sameRoom(Occupant *o, const char *roomname, const char *service) {
    return !strcasecmp(o->roomname, roomname ? roomname : "") && !strcasecmp(o->service, service ? service : "");
}

static Occupant *findOccupant(const char *identifier, const char *roomname, const char *service) {
    for (Occupant *o = occupants; o; o = o->next)
        if (!strcmp(o->identifier, identifier) && sameRoom(o, roomname, service)) return o;
    return NULL;
}

static void removeOccupant(Occupant *gone) {
    for (Occupant **p = &occupants; *p; p = &(*p)->next)
        if (*p == gone) { *p = gone->next; break; }
    free(gone->identifier); free(gone->roomname); free(gone->service); free(gone->nickname);
    free(gone);
}

/* The occupant is no longer in its room: the others present get memberLeaveCallback. */
static void vacate(Occupant *gone) {
    gone->present = 0;
    for (Occupant *o = occupants; o; o = o->next)
        if (o->present && sameRoom(o, gone->roomname, gone->service))
            post(K_ROOM_STR, o->memberLeaveCb, o->identifier, o->roomname, o->service, gone->nickname, NULL, 0, 0);
}

/* The connection ended with `error`: answer disConnectCallback, then leave every room. */
static void endConnection(Client *c, int error) {
    c->connected = 0;
    post(K_ID_INT, c->disConnectCb, c->identifier, NULL, NULL, NULL, NULL, error, 0);
    for (Occupant *o = occupants; o; o = o->next)
        if (o->present && !strcmp(o->identifier, c->identifier)) vacate(o);
}

EXPORT void xmppClientConnect(const char *identifier, const char *host, int port, const char *username,
                              const char *password, const char *resource, int maxReConnectCount,
                              IdCb connectCallback, IdIntCb connectFailCallback, MessageCb receivedMessageCallback,
                              IdIntCb disConnectCallback, IdCb reConnectingCallback, IdCb reConnectedCallback,
                              int debug) {
    pthread_mutex_lock(&lock);
    Client *c = findClient(identifier);
    if (!c) {
        c = calloc(1, sizeof(Client));
        c->identifier = copy(identifier);
        c->next = clients;
        clients = c;
    }
    free(c->username);
    c->username = copy(username);
    c->connected = 1;
    c->connectCb = connectCallback;
    c->messageCb = receivedMessageCallback;
    c->disConnectCb = disConnectCallback;
    c->reConnectingCb = reConnectingCallback;
    c->reConnectedCb = reConnectedCallback;
    post(K_ID, c->connectCb, identifier, NULL, NULL, NULL, NULL, 0, 0);
    pthread_mutex_unlock(&lock);
}

/* A direct message goes to the connected client whose username the JSON field "to" names, else back to the sender. */
EXPORT void xmppClientSendMessage(const char *identifier, const char *message) {
    pthread_mutex_lock(&lock);
    Client *from = findClient(identifier), *to = from;
    const char *p = message ? strstr(message, "\"to\"") : NULL;
    if (from && from->connected && p) {
        p += 4;
        while (*p == ' ' || *p == ':') p++;
        const char *end = *p == '"' ? strchr(++p, '"') : NULL;
        for (Client *c = clients; end && c; c = c->next)
            if (c->connected && strlen(c->username) == (size_t)(end - p) && !strncmp(c->username, p, end - p)) to = c;
    }
    if (from && from->connected)
        post(K_MESSAGE, to->messageCb, to->identifier, message, from->username, NULL, NULL, MsgChat, 0);
    pthread_mutex_unlock(&lock);
}

EXPORT void xmppClientDisConnect(const char *identifier) {
    pthread_mutex_lock(&lock);
    Client *c = findClient(identifier);
    if (c && c->connected) endConnection(c, ConnUserDisconnected);
    pthread_mutex_unlock(&lock);
}

EXPORT void xmppClientJoinRoom(const char *identifier, const char *roomname, const char *nickname,
                               const char *password, const char *service, JoinCb joinCallback,
                               MemberJoinCb memberJoinCallback, void *joinFailCallback, RoomCb leaveCallback,
                               RoomStrCb memberLeaveCallback, RoomStrCb beKickCallback,
                               RoomStr2Cb memberBeKickCallback, RoomStr2Cb receivedMessageCallback) {
    pthread_mutex_lock(&lock);
    Occupant *me = findOccupant(identifier, roomname, service);
    if (me) {
        if (me->present) vacate(me);
        removeOccupant(me);
    }
    me = calloc(1, sizeof(Occupant));
    me->identifier = copy(identifier);
    me->roomname = copy(roomname);
    me->service = copy(service);
    me->nickname = copy(nickname);
    me->joinCb = joinCallback;
    me->memberJoinCb = memberJoinCallback;
    me->leaveCb = leaveCallback;
    me->memberLeaveCb = memberLeaveCallback;
    me->beKickCb = beKickCallback;
    me->memberBeKickCb = memberBeKickCallback;
    me->messageCb = receivedMessageCallback;
    /* As a MUC presence list: the newcomer first hears of each occupant already there (in the order they came),
       then of its own entry; then the others hear of the newcomer. The first occupant owns the room. */
    int first = 1;
    for (int order = 0; order < joinOrder; order++)
        for (Occupant *o = occupants; o; o = o->next)
            if (o->order == order && o->present && sameRoom(o, roomname, service)) {
                first = 0;
                post(K_MEMBER_JOIN, me->memberJoinCb, identifier, me->roomname, me->service, o->nickname, NULL,
                     o->affiliation, o->role);
            }
    me->present = 1;
    me->order = joinOrder++;
    me->affiliation = first ? AffOwner : AffMember;
    me->role = first ? RoleModerator : RoleParticipant;
    post(K_JOIN, me->joinCb, identifier, me->roomname, me->service, NULL, NULL, me->affiliation, me->role);
    for (Occupant *o = occupants; o; o = o->next)
        if (o->present && sameRoom(o, roomname, service))
            post(K_MEMBER_JOIN, o->memberJoinCb, o->identifier, o->roomname, o->service, me->nickname, NULL,
                 me->affiliation, me->role);
    me->next = occupants;
    occupants = me;
    pthread_mutex_unlock(&lock);
}

/* A group chat: every occupant present gets it, the sender too, under the sender's room nickname. */
EXPORT void xmppClientSendRoomMessage(const char *identifier, const char *roomname, const char *service,
                                      const char *message) {
    pthread_mutex_lock(&lock);
    Occupant *from = findOccupant(identifier, roomname, service);
    if (from && from->present)
        for (Occupant *o = occupants; o; o = o->next)
            if (o->present && sameRoom(o, roomname, service))
                post(K_ROOM_STR2, o->messageCb, o->identifier, o->roomname, o->service, from->nickname, message, 0, 0);
    pthread_mutex_unlock(&lock);
}

EXPORT void xmppClientLeaveRoom(const char *identifier, const char *roomname, const char *service) {
    pthread_mutex_lock(&lock);
    Occupant *me = findOccupant(identifier, roomname, service);
    if (me) {
        if (me->present) vacate(me);
        post(K_ROOM, me->leaveCb, identifier, me->roomname, me->service, NULL, NULL, 0, 0);
        removeOccupant(me);
    }
    pthread_mutex_unlock(&lock);
}

EXPORT void xmppTestEndConnection(const char *identifier, int error) {
    pthread_mutex_lock(&lock);
    Client *c = findClient(identifier);
    if (c && c->connected) endConnection(c, error);
    pthread_mutex_unlock(&lock);
}

EXPORT void xmppTestReconnect(const char *identifier) {
    pthread_mutex_lock(&lock);
    Client *c = findClient(identifier);
    if (c && c->connected) {
        post(K_ID, c->reConnectingCb, identifier, NULL, NULL, NULL, NULL, 0, 0);
        post(K_ID, c->reConnectedCb, identifier, NULL, NULL, NULL, NULL, 0, 0);
    }
    pthread_mutex_unlock(&lock);
}

EXPORT void xmppTestKick(const char *roomname, const char *service, const char *nickname, const char *reason) {
    pthread_mutex_lock(&lock);
    for (Occupant *k = occupants; k; k = k->next)
        if (k->present && sameRoom(k, roomname, service) && !strcmp(k->nickname, nickname ? nickname : "")) {
            post(K_ROOM_STR, k->beKickCb, k->identifier, k->roomname, k->service, reason, NULL, 0, 0);
            for (Occupant *o = occupants; o; o = o->next)
                if (o != k && o->present && sameRoom(o, roomname, service))
                    post(K_ROOM_STR2, o->memberBeKickCb, o->identifier, o->roomname, o->service, reason, k->nickname,
                         0, 0);
            removeOccupant(k);
            break;
        }
    pthread_mutex_unlock(&lock);
}

EXPORT void xmppTestReset(void) {
    pthread_mutex_lock(&lock);
    while (occupants) removeOccupant(occupants);
    while (clients) {
        Client *c = clients;
        clients = c->next;
        free(c->identifier); free(c->username); free(c);
    }
    if (queue) {
        /* the old worker may be inside a callback: it ends when that returns, and a fresh one serves new events */
        while (queue->head) {
            Event *e = queue->head;
            queue->head = e->next;
            freeEvent(e);
        }
        queue->dead = 1;
        pthread_cond_signal(&queue->cond);
        queue = NULL;
    }
    joinOrder = 0;
    pthread_mutex_unlock(&lock);
}
