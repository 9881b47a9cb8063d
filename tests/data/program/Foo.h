#import <Foundation/Foundation.h>

typedef NS_ENUM(NSInteger, FooStyle) {
	FooStylePlain,
	FooStyleFancy
};

extern NSString * const FooDidChangeNotification;

@interface FooWidget : NSObject
@property (nonatomic, copy) NSString *title;
- (instancetype)initWithTitle:(NSString *)title;
- (void)drawWithStyle:(FooStyle)style;
+ (FooWidget *)sharedWidget;
@end
