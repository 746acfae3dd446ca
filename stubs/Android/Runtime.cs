// Stand-in for Android.Runtime (JniHandleOwnership, the Java-object base) and the bits of
// Java.Lang / Java.IO that the Droid code's Android calls hand around. There is no Java VM: these
// are plain .NET objects.
using System;

namespace Android.Runtime
{
    /// <summary>How a managed wrapper owns its Java handle; kept only so the wrapper
    /// constructors (IntPtr, JniHandleOwnership) of the Droid code compile and can be called.</summary>
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }
}

namespace Java.Lang
{
    /// <summary>Base of the Android objects: a handle that is never a real JNI reference.</summary>
    public class Object : Android.Runtime.IJavaObject
    {
        public Object() { }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Java.IO
{
    /// <summary>An open file: the stand-in keeps its path.</summary>
    public class FileDescriptor : Java.Lang.Object
    {
        public FileDescriptor(string path) { Path = path; }

        public string Path { get; }
    }
}
