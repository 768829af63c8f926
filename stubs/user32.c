/* Stand-in for the two user32.dll calls the program makes (Windows only), built as libuser32.so.
   Window messages get ids as on Windows; there is no window manager to deliver them to. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

static uint16_t *names[0x4000];
static unsigned count;

static size_t length(const uint16_t *text)
{
    size_t n = 0;
    while (text[n] != 0)
        n++;
    return n;
}

/* The same name always gets the same id; ids count up from 0xC000, and 0 means none is left. */
unsigned RegisterWindowMessageW(const uint16_t *name)
{
    size_t n = length(name);
    for (unsigned i = 0; i < count; i++)
        if (length(names[i]) == n && memcmp(names[i], name, n * sizeof *name) == 0)
            return 0xC000 + i;
    if (count == sizeof names / sizeof *names || (names[count] = malloc((n + 1) * sizeof *name)) == NULL)
        return 0;
    memcpy(names[count], name, (n + 1) * sizeof *name);
    return 0xC000 + count++;
}

/* No window receives the message, so nothing answers it. */
intptr_t SendMessageW(void *window, int message, intptr_t wParam, intptr_t lParam)
{
    return 0;
}
