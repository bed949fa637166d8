/*
 * Stand-in for the Windows DLL user32.dll, built as libuser32.so for Mono on Linux.
 * It holds only the user32 functions the project calls on a path that runs here:
 *
 *   PeekMessage, TranslateMessage, DispatchMessage   (014 AMSChannelMaster.cs ExecuteQuerySync wait loop)
 *   GetMessage, PostThreadMessage                    (the COM server message loop, 001 COMWrapper
 *                                                      NativeMethod / 005 COMServer.cs: GetMessage
 *                                                      until Exit/Unlock posts WM_QUIT)
 *
 * There are no windows here, only thread message queues, used by the COM server loop:
 * PostThreadMessage(threadId, ...) takes the id from GetCurrentThreadId of libkernel32.so (the
 * kernel thread id), accepts any live thread of this process and queues the message for it;
 * GetMessage blocks until a matching message arrives and answers FALSE for WM_QUIT. Filters follow
 * Windows: wMsgFilterMin = wMsgFilterMax = 0 takes every message, WM_QUIT is taken whatever the
 * filter; all messages here are thread messages (hwnd NULL), so hWnd NULL or -1 matches them and
 * any other hWnd matches none but WM_QUIT.
 * PeekMessage always answers "no message" (FALSE) and leaves lpMsg untouched: its only caller (014)
 * passes Mono's System.Windows.Interop.MSG, which in Mono's WindowsBase is an empty struct of size 1
 * (all members throw NotImplementedException), so a 48-byte MSG must never be written into it; the
 * 014 loop then sleeps 50 ms and polls again until its query completes. Nothing posts to such a
 * thread in this project (PostThreadMessage targets only the COM server's GetMessage thread).
 * TranslateMessage translates nothing (there is no keyboard) and answers FALSE; DispatchMessage has
 * no window procedure to call for a thread message and answers 0. Other user32 imports (menus,
 * SetForegroundWindow in the WPF programs) never run here.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

#define WM_QUIT   0x0012u

/* The Windows MSG layout (x64: 48 bytes), as the project's COMWrapper.MSG (001 Utility.cs) and
 * 005's MSG lay it out. */
typedef struct {
    void *hwnd;
    uint32_t message;
    uintptr_t wParam;
    intptr_t lParam;
    uint32_t time;
    int32_t pt_x, pt_y;
} MSG;

typedef struct node { MSG msg; struct node *next; } node_t;

typedef struct queue {
    uint32_t tid;
    node_t *head, *tail;
    pthread_cond_t cond;
    struct queue *next;
} queue_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static queue_t *queues;
static pthread_key_t owner_key;
static pthread_once_t key_once = PTHREAD_ONCE_INIT;

static uint32_t self_tid(void) { return (uint32_t)syscall(SYS_gettid); }

static uint32_t tick_count(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)((uint64_t)ts.tv_sec * 1000u + (uint64_t)ts.tv_nsec / 1000000u);
}

/* When a thread ends, its queue goes (so a later thread that gets the same id starts empty). */
static void drop_queue(void *arg)
{
    queue_t *q = arg;
    pthread_mutex_lock(&lock);
    for (queue_t **p = &queues; *p; p = &(*p)->next)
        if (*p == q) { *p = q->next; break; }
    pthread_mutex_unlock(&lock);
    for (node_t *n = q->head, *nx; n; n = nx) { nx = n->next; free(n); }
    pthread_cond_destroy(&q->cond);
    free(q);
}

static void key_init(void) { pthread_key_create(&owner_key, drop_queue); }

/* Called with `lock` held. */
static queue_t *find_queue(uint32_t tid, int create)
{
    for (queue_t *q = queues; q; q = q->next)
        if (q->tid == tid) return q;
    if (!create) return NULL;
    queue_t *q = calloc(1, sizeof *q);
    if (!q) return NULL;
    q->tid = tid;
    pthread_cond_init(&q->cond, NULL);
    q->next = queues;
    queues = q;
    return q;
}

/* The calling thread's queue; called with `lock` held. */
static queue_t *own_queue(void)
{
    pthread_once(&key_once, key_init);
    queue_t *q = find_queue(self_tid(), 1);
    if (q && pthread_getspecific(owner_key) != q) pthread_setspecific(owner_key, q);
    return q;
}

static int matches(const MSG *m, void *hwnd, uint32_t min, uint32_t max)
{
    if (m->message == WM_QUIT) return 1;
    int32_t h = (int32_t)(intptr_t)hwnd;         /* HWNDs carry 32 significant bits */
    if (h == -1 && m->hwnd != NULL) return 0;    /* -1: thread messages only */
    if (h != 0 && h != -1 && (int32_t)(intptr_t)m->hwnd != h) return 0;
    if (min == 0 && max == 0) return 1;
    return m->message >= min && m->message <= max;
}

/* Finds the first matching message; *prev gets its predecessor. Called with `lock` held. */
static node_t *find_msg(queue_t *q, void *hwnd, uint32_t min, uint32_t max, node_t **prev)
{
    node_t *p = NULL;
    for (node_t *n = q->head; n; p = n, n = n->next)
        if (matches(&n->msg, hwnd, min, max)) { *prev = p; return n; }
    return NULL;
}

static void unlink_msg(queue_t *q, node_t *n, node_t *prev)
{
    if (prev) prev->next = n->next; else q->head = n->next;
    if (q->tail == n) q->tail = prev;
    free(n);
}

EXPORT int PeekMessage(MSG *msg, void *hwnd, uint32_t min, uint32_t max, uint32_t remove)
{
    (void)msg; (void)hwnd; (void)min; (void)max; (void)remove;
    return 0;
}

/* Answers nonzero for a message other than WM_QUIT, 0 for WM_QUIT, -1 on error. */
EXPORT int GetMessage(MSG *msg, void *hwnd, uint32_t min, uint32_t max)
{
    if (!msg) { errno = EFAULT; return -1; }
    pthread_mutex_lock(&lock);
    queue_t *q = own_queue();
    if (!q) { pthread_mutex_unlock(&lock); errno = ENOMEM; return -1; }
    node_t *prev, *n;
    while (!(n = find_msg(q, hwnd, min, max, &prev)))
        pthread_cond_wait(&q->cond, &lock);
    *msg = n->msg;
    unlink_msg(q, n, prev);
    pthread_mutex_unlock(&lock);
    return msg->message != WM_QUIT;
}

EXPORT int PostThreadMessage(uint32_t tid, uint32_t message, uintptr_t wParam, intptr_t lParam)
{
    char task[64];
    snprintf(task, sizeof task, "/proc/self/task/%u", tid);
    if (tid == 0 || access(task, F_OK) != 0) { errno = ESRCH; return 0; }  /* ERROR_INVALID_THREAD_ID */
    node_t *n = calloc(1, sizeof *n);
    if (!n) { errno = ENOMEM; return 0; }
    n->msg.message = message;
    n->msg.wParam = wParam;
    n->msg.lParam = lParam;
    n->msg.time = tick_count();
    pthread_mutex_lock(&lock);
    queue_t *q = find_queue(tid, 1);
    if (!q) { pthread_mutex_unlock(&lock); free(n); errno = ENOMEM; return 0; }
    if (q->tail) q->tail->next = n; else q->head = n;
    q->tail = n;
    pthread_cond_broadcast(&q->cond);
    pthread_mutex_unlock(&lock);
    return 1;
}

EXPORT int TranslateMessage(const MSG *msg)
{
    (void)msg;
    return 0;
}

EXPORT intptr_t DispatchMessage(const MSG *msg)
{
    (void)msg;
    return 0;
}
