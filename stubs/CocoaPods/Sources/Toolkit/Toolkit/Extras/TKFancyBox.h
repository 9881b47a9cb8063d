/* Stand-in for a pod's source (stubs/CocoaPods): Toolkit's Extras subspec. */
#import "TKBox.h"

@protocol TKFancyBoxDelegate <NSObject>
- (void)fancyBoxDidSparkle:(id)box;
@end

@interface TKFancyBox : TKBox
@property (nonatomic, assign) id<TKFancyBoxDelegate> delegate;
@end
