/* Stand-in for Apple's Foundation NSAppleScript.h (macOS only). */
#import <Foundation/NSString.h>

@interface NSAppleScript : NSObject
@property (readonly) NSString *source;
@end
