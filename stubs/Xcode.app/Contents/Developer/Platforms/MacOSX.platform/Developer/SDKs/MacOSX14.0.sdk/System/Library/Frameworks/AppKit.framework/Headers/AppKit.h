/* Stand-in for Apple's AppKit umbrella header. */
#import <Foundation/Foundation.h>
#import <AppKit/NSView.h>
