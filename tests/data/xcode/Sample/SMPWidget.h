#import <Foundation/Foundation.h>

@interface SMPWidget : NSObject
@property (nonatomic) NSInteger count;
- (void)reset;
@end
