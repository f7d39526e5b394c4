/*
 * Stand-in for the user32 entry points the program calls, built into libwinapi.so for Mono.
 * RegisterClipboardFormatA: registers a clipboard format name and returns its id, from 0xC000 up;
 * the same name (case-insensitive) always gets the same id, 0 when the name is empty or the table
 * is full.
 */
#include <string.h>
#include <strings.h>
#include <stdlib.h>
#include <pthread.h>

#define FIRST_FORMAT 0xC000
#define MAX_FORMATS 0x4000

static char *formats[MAX_FORMATS];
static int format_count;
static pthread_mutex_t formats_lock = PTHREAD_MUTEX_INITIALIZER;

unsigned int RegisterClipboardFormatA(const char *name)
{
    unsigned int id = 0;
    int i;

    if (name == NULL || name[0] == '\0')
        return 0;

    pthread_mutex_lock(&formats_lock);
    for (i = 0; i < format_count; i++)
    {
        if (strcasecmp(formats[i], name) == 0)
        {
            id = FIRST_FORMAT + i;
            break;
        }
    }
    if (id == 0 && format_count < MAX_FORMATS)
    {
        formats[format_count] = strdup(name);
        id = FIRST_FORMAT + format_count++;
    }
    pthread_mutex_unlock(&formats_lock);
    return id;
}
