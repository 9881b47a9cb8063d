/* Stand-in for Apple's UIKit UIView.h. */
#import <Foundation/Foundation.h>

@interface UIView : NSObject
@property (nonatomic, getter=isHidden) BOOL hidden;
- (void)setNeedsLayout;
@end
