/* Stand-in for Apple's Foundation NSString.h. */
#import <Foundation/NSObject.h>

NS_ASSUME_NONNULL_BEGIN

typedef NS_OPTIONS(NSUInteger, NSStringCompareOptions) {
	NSCaseInsensitiveSearch = 1,
	NSLiteralSearch = 2
};

@interface NSString : NSObject
@property (readonly) NSUInteger length;
- (NSString *)stringByAppendingString:(NSString *)aString;
- (NSComparisonResult)compare:(NSString *)string options:(NSStringCompareOptions)mask;
@end

NS_ASSUME_NONNULL_END
