// Stand-in for Xamarin.Mac's ObjCRuntime: a selector names a method marked [Export] with that name.
namespace ObjCRuntime
{
    public class Selector
    {
        public Selector(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
