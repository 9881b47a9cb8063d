/* Stand-in for Apple's UIKit UIView.h. */
#import <Foundation/Foundation.h>

NS_ASSUME_NONNULL_BEGIN

typedef NS_ENUM(NSInteger, UIViewContentMode) {
	UIViewContentModeScaleToFill,
	UIViewContentModeCenter
};

@interface UIView : NSObject
@property (nonatomic) UIViewContentMode contentMode;
@property (nonatomic, getter=isHidden) BOOL hidden;
- (void)setNeedsLayout;
@end

NS_ASSUME_NONNULL_END
