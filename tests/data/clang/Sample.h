@interface NSObject
- (instancetype)init;
@end

@protocol Named
@optional
- (void)rename:(int)x;
@end

typedef long NSInteger;
typedef enum Color : NSInteger Color;
enum Color : NSInteger { Red = 0, Blue = 1 << 3 };

typedef void (^Handler)(int);

@interface Foo : NSObject <Named>
@property (nonatomic, copy, nullable) Foo *name;
- (void)doIt:(int)x with:(Handler)h;
@end

int foo (int x, const char *y);
