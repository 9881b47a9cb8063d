/* Stand-in for Apple's Foundation NSAppleScript.h (macOS only). */
#import <Foundation/NSString.h>

NS_ASSUME_NONNULL_BEGIN

@interface NSAppleScript : NSObject
- (nullable instancetype)initWithSource:(NSString *)source;
@property (readonly, nullable) NSString *source;
@end

NS_ASSUME_NONNULL_END
