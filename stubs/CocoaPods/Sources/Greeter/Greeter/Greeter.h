/* Stand-in for a pod's source (stubs/CocoaPods): the Greeter pod's umbrella header. */
#import <Foundation/Foundation.h>
#import "GRTGreeter.h"
