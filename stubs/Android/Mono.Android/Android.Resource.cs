// Stand-in for Mono.Android's Android.Resource (Android is the host and is not on this machine): the
// framework's own resource ids that the code names.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Home = 16908332;
        }
    }
}
