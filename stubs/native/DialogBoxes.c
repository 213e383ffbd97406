/* Stand-in for the native "DialogBoxes" library: no window can be shown here, so each dialog
   prints its kind, title and message on one line and answers 1 (OK). */
#include <stdio.h>

static int show(const char* kind, const char* message, const char* title)
{
    printf("%s: %s: %s\n", kind, title, message);
    fflush(stdout);
    return 1;
}

int ShowDialog_INFORMATION(const char* message, const char* title) { return show("INFORMATION", message, title); }
int ShowDialog_WARNING(const char* message, const char* title) { return show("WARNING", message, title); }
int ShowDialog_ERROR(const char* message, const char* title) { return show("ERROR", message, title); }
