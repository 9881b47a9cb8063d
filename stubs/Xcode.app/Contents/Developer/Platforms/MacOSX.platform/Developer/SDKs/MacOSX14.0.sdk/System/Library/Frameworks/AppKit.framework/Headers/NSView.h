/* Stand-in for Apple's AppKit NSView.h. */
#import <Foundation/Foundation.h>

@interface NSView : NSObject
@property (getter=isHidden) BOOL hidden;
- (void)layout;
@end
