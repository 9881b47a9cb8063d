/* Stand-in for Apple's Foundation NSString.h. */
#import <Foundation/NSObject.h>

NS_ASSUME_NONNULL_BEGIN

@interface NSString : NSObject
@property (readonly) NSUInteger length;
- (NSString *)stringByAppendingString:(NSString *)aString;
@end

NS_ASSUME_NONNULL_END
