/* Stand-in for the one shell32.dll call the program makes (Windows only), built as libshell32.so.
   There is no taskbar to group windows under the id, so it is accepted as it is. */
#include <stdint.h>

int SetCurrentProcessExplicitAppUserModelID(const uint16_t *appId)
{
    return 0; /* S_OK */
}
