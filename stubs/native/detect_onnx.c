// Stands in for detect_onnx.dll, the ONNX defect detector on a GPU: a model handle exists while its file does, and detection finds no candidates.
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct model { struct model *next; } model;
static model *live;  // handles given out and not yet released
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;

// Unlinks m from the live handles when drop is set; whether m was live.
static int find(model *m, int drop)
{
    model **p;
    pthread_mutex_lock(&mu);
    for (p = &live; *p && *p != m; p = &(*p)->next);
    int found = m && *p;
    if (found && drop) *p = m->next;
    pthread_mutex_unlock(&mu);
    return found;
}

void *init_detect(const char *path, int len, int gpu, float conf, float iou, int w, int h)
{
    char *p = strndup(path, len);
    struct stat st;
    model *m = NULL;
    for (char *c = p; *c; c++) if (*c == '\\') *c = '/';
    if (!stat(p, &st) && S_ISREG(st.st_mode) && (m = calloc(1, sizeof *m)))
    {
        pthread_mutex_lock(&mu); m->next = live; live = m; pthread_mutex_unlock(&mu);
    }
    free(p);
    return m;
}

// container: 5000 candidates of 11 ints and a float; status 0 on a live model with image planes, -1 otherwise.
int detect_sliding_ex(void *m, unsigned char **img, int count, int h, int w, int ow, int oh, int ox, int oy, void *container)
{
    memset(container, 0, 5000 * 12 * 4);
    return find(m, 0) && img && count > 0 && h > 0 && w > 0 ? 0 : -1;
}

void release_detect(void *m)
{
    if (find(m, 1)) free(m);
}
