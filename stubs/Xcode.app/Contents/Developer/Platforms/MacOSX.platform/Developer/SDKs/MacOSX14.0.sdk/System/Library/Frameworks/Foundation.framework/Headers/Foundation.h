/* Stand-in for Apple's Foundation umbrella header (MacOSX SDK). */
#import <Foundation/NSObjCRuntime.h>
#import <Foundation/NSObject.h>
#import <Foundation/NSString.h>
#import <Foundation/NSAppleScript.h>
