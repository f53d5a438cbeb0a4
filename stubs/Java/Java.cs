// Stand-in for the Java side of Xamarin.Android (Java.Lang, Java.IO, Java.Nio, Java.Interop): plain .NET objects and files.
using System;
using System.IO;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        /// <summary>
        /// Both arguments are ignored in this stub; in Xamarin.Android this constructor wraps the
        /// existing Java object that the handle refers to.
        /// </summary>
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing) { }
    }

    public interface ICharSequence { }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public class IllegalArgumentException : System.ArgumentException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class Thread : Object
    {
        public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute { }
}

namespace Java.IO
{
    public class IOException : System.IO.IOException
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public static readonly string Separator = "/";

        public File(string path) { Path = path; }
        public File(File dir, string name) : this(System.IO.Path.Combine(dir.Path, name)) { }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        /// <summary>
        /// Returns true even when the directory already existed, unlike Java, which returns false
        /// in that case.
        /// </summary>
        public bool Mkdirs() { Directory.CreateDirectory(Path); return true; }
        /// <summary>
        /// This stub tests only whether the path exists; Java also checks that the app may write to
        /// it.
        /// </summary>
        public bool CanWrite() => Directory.Exists(Path) || System.IO.File.Exists(Path);
        // Sets the owner's read permission, and everybody's unless ownerOnly.
        public bool SetReadable(bool readable, bool ownerOnly)
        {
            if (!Exists()) return false;
            var bits = UnixFileMode.UserRead | (ownerOnly ? 0 : UnixFileMode.GroupRead | UnixFileMode.OtherRead);
            var mode = System.IO.File.GetUnixFileMode(Path);
            System.IO.File.SetUnixFileMode(Path, readable ? mode | bits : mode & ~bits);
            return true;
        }
        public bool Delete()
        {
            if (!Exists()) return false;
            System.IO.File.Delete(Path);
            return true;
        }
        public override string ToString() => Path;
    }

    public class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path) { Path = path; }
        internal string Path { get; }
    }

    public class FileInputStream : Java.Lang.Object
    {
        public FileInputStream(File file)
        {
            if (!System.IO.File.Exists(file.Path)) throw new FileNotFoundException(file.Path);
            Channel = new Java.Nio.Channels.FileChannel(new FileStream(file.Path, FileMode.Open, FileAccess.Read));
        }
        public Java.Nio.Channels.FileChannel Channel { get; }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        public FileOutputStream(File file)
        {
            try { Channel = new Java.Nio.Channels.FileChannel(new FileStream(file.Path, FileMode.Create, FileAccess.Write)); }
            catch (DirectoryNotFoundException) { throw new FileNotFoundException(file.Path); }
        }
        public Java.Nio.Channels.FileChannel Channel { get; }
        public void Write(byte[] buffer) => Channel.Stream.Write(buffer, 0, buffer.Length);
        public void Flush() => Channel.Stream.Flush();
        public void Close() => Channel.Close();
    }

    public class FileReader : Java.Lang.Object
    {
        public FileReader(FileDescriptor fd) { Reader = new StreamReader(fd.Path); }
        internal StreamReader Reader { get; }
        protected override void Dispose(bool disposing) => Reader.Dispose();
    }

    public class BufferedReader : Java.Lang.Object
    {
        private readonly FileReader reader;
        public BufferedReader(FileReader reader) { this.reader = reader; }
        public string ReadLine() => reader.Reader.ReadLine();
    }
}

namespace Java.Nio.Channels
{
    public class FileChannel : Java.Lang.Object
    {
        internal FileChannel(FileStream stream) { Stream = stream; }
        internal FileStream Stream { get; }
        public long Size() => Stream.Length;
        /// <summary>
        /// This stub copies all of src from its current position and returns count whatever was
        /// copied. Java copies at most count bytes, returns the number it copied and leaves this
        /// channel's position unchanged.
        /// </summary>
        public long TransferFrom(FileChannel src, long position, long count)
        {
            Stream.Position = position;
            src.Stream.CopyTo(Stream);
            return count;
        }
        public void Close() => Stream.Dispose();
    }
}
