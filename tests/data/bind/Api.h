#import <Foundation/Foundation.h>

#pragma clang assume_nonnull begin

typedef NS_ENUM(NSInteger, SPKind) {
	SPKindNone,
	SPKindBig = 5
};

typedef NS_OPTIONS(NSUInteger, SPFlags) {
	SPFlagsRead = 1 << 0,
	SPFlagsWrite = 1 << 1
};

enum SPPlain : unsigned int { SPPlainOne = 1 };

typedef struct {
	int x;
	CGFloat y;
} SPPoint;

typedef void (^SPHandler)(BOOL done, NSError * _Nullable error);

extern NSString * const SPKey;

int SPCount (int level);

@protocol SPDelegate <NSObject>
- (void)didFinish:(id)sender;
@optional
@property (nonatomic) NSInteger level;
@end

@interface SPWidget : NSObject <NSCoding>
- (instancetype)initWithName:(NSString *)name;
+ (SPWidget *)widgetWithKind:(SPKind)kind;
@property (nonatomic, copy, nullable) NSString *title;
@property (nonatomic, weak) id<SPDelegate> delegate;
@property (readonly, getter=isEmpty) BOOL empty;
@property (readonly) NSArray<NSString *> *names;
@property (readonly) NSArray *items;
- (NSUInteger)count;
- (BOOL)save:(NSError **)error;
- (void)run:(SPHandler)handler;
@end

@interface SPWidget (Extras)
- (void)reset;
@end

#pragma clang assume_nonnull end
