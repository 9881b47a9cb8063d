/* Stand-in for Apple's UIKit umbrella header. */
#import <Foundation/Foundation.h>
#import <UIKit/UIView.h>
