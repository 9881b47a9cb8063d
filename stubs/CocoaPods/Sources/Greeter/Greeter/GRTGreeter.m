/* Stand-in for a pod's source (stubs/CocoaPods): not compiled by the stand-ins. */
#import "GRTGreeter.h"

@implementation GRTGreeter
@end
