// Stand-in for macOS's CoreFoundation framework: a run loop only names where work is scheduled;
// the stand-ins that are scheduled on it run in the background.
using Foundation;

namespace CoreFoundation
{
    public class CFRunLoop
    {
        public static CFRunLoop Current { get; } = new CFRunLoop();

        public static NSString ModeDefault { get; } = new NSString("kCFRunLoopDefaultMode");
    }
}
