// Stand-in for the Sign in with Apple plug-in (AppleAuth): the reader of the native answers, which
// the manager is given. The stand-in manager has no native answers to read.
namespace AppleAuth.Native
{
    public class PayloadDeserializer
    {
    }
}
