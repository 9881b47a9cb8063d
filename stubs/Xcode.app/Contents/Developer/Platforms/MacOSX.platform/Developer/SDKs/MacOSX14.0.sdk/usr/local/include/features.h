/* Stand-in Xcode's macOS SDK: a shim over Debian's features.h (usr/include links to Debian's
   headers). _GNU_SOURCE makes glibc define what LLVM's headers expect of Darwin's (BYTE_ORDER);
   Clang predefines __nonnull as _Nonnull for Darwin, so glibc gets to define its own. */
#ifndef _FEATURES_H
#define _GNU_SOURCE 1
#undef __nonnull
#endif
#include_next <features.h>
