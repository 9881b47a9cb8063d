/* Stand-in for a pod's source (stubs/CocoaPods): the Greeter pod's class. */
#import <Foundation/Foundation.h>

NS_ASSUME_NONNULL_BEGIN

typedef NS_ENUM(NSInteger, GRTGreetingStyle) {
	GRTGreetingStyleFormal,
	GRTGreetingStyleCasual
};

@interface GRTGreeter : NSObject
@property (nonatomic) GRTGreetingStyle style;
- (instancetype)initWithName:(NSString *)name;
- (NSString *)greet;
@end

NS_ASSUME_NONNULL_END
