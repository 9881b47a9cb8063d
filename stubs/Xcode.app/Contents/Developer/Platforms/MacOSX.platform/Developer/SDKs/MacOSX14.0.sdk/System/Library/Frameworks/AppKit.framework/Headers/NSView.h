/* Stand-in for Apple's AppKit NSView.h. */
#import <Foundation/Foundation.h>

NS_ASSUME_NONNULL_BEGIN

typedef NS_OPTIONS(NSUInteger, NSAutoresizingMaskOptions) {
	NSViewWidthSizable = 2,
	NSViewHeightSizable = 16
};

@interface NSView : NSObject
@property (getter=isHidden) BOOL hidden;
@property NSAutoresizingMaskOptions autoresizingMask;
- (void)layout;
@end

NS_ASSUME_NONNULL_END
