#import <Foundation/Foundation.h>
#import <Sample/SMPWidget.h>
