/* Stand-in for Apple's Foundation umbrella header (iPhoneOS SDK). */
#import <Foundation/NSObjCRuntime.h>
#import <Foundation/NSObject.h>
#import <Foundation/NSString.h>
