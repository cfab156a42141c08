// Stand-in for the Java interop types of Xamarin.Android (Java.Lang, Java.Security): base class only, no JNI.
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }

        public Object(IntPtr handle, JniHandleOwnership transfer) { }

        public void Dispose() { }
    }
}

namespace Java.Security
{
    // Present so that `using Java.Security;` compiles; nothing in it is called.
    public class GeneralSecurityException : Exception { }
}
