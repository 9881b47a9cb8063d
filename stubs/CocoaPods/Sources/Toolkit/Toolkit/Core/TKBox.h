/* Stand-in for a pod's source (stubs/CocoaPods): Toolkit's Core subspec. */
#import <Foundation/Foundation.h>

typedef NS_OPTIONS(NSUInteger, TKBoxEdges) {
	TKBoxEdgeTop = 1 << 0,
	TKBoxEdgeBottom = 1 << 1
};

@interface TKBox : NSObject
@property (nonatomic) TKBoxEdges edges;
+ (instancetype)boxWithEdges:(TKBoxEdges)edges;
@end
