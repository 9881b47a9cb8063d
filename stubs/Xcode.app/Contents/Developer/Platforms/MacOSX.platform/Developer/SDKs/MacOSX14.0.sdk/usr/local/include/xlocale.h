/* Stand-in Xcode's macOS SDK: Darwin's xlocale.h, which libc++ includes; glibc's locale.h holds it. */
#include <locale.h>
