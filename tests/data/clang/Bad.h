@interface Broken : Missing
@end
