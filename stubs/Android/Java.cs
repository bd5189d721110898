// Stand-in for the Java side of Xamarin.Android (Java.Lang, Java.IO, Java.Util) on this host:
// only the members the app calls. Runtime.Exec("su") answers as the phone is set (rooted or not).
using System.IO;
using System.Text;

namespace Java.Lang
{
    public class Object
    {
    }

    public interface ICharSequence
    {
        int Length();
        char CharAt(int index);
    }

    public class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value ?? ""; }
        public int Length() { return value.Length; }
        public char CharAt(int index) { return value[index]; }
        public override string ToString() { return value; }
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        readonly System.Action action;
        public Runnable(System.Action action) { this.action = action; }
        public void Run() { action(); }
    }

    public class Class
    {
        public string Name { get; internal set; }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
        /// <summary>
        /// The name always starts with java.lang., so an IOException reports java.lang.IOException,
        /// while Java names it java.io.IOException.
        /// </summary>
        public Class Class => new Class { Name = "java.lang." + GetType().Name };
    }

    public class SecurityException : Exception
    {
        public SecurityException(string message) : base(message) { }
    }

    public class Process : Object
    {
        public Stream OutputStream { get; internal set; }
        public Stream InputStream { get; internal set; }

        /// <summary>Ends the process and closes its streams.</summary>
        public void Destroy() { OutputStream.Dispose(); InputStream.Dispose(); }
    }

    public class Runtime : Object
    {
        public static Runtime GetRuntime() { return new Runtime(); }

        /// <summary>Only "su" exists: on a rooted phone it answers "id" as root.</summary>
        public Process Exec(string command)
        {
            if (command != "su" || !Android.Host.Phone.Current.Rooted)
                throw new Java.IO.IOException("Cannot run program \"" + command + "\": error=2, No such file or directory");
            // Anything written to OutputStream is ignored and InputStream always holds this one
            // line, while a real su shell answers each command written to it.
            return new Process
            {
                OutputStream = new MemoryStream(),
                InputStream = new MemoryStream(Encoding.ASCII.GetBytes("uid=0(root) gid=0(root) groups=0(root)\n"))
            };
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class EOFException : IOException
    {
        public EOFException() : base(null) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }
        public string AbsolutePath { get; }
    }

    public class DataOutputStream : Java.Lang.Object
    {
        readonly Stream stream;
        public DataOutputStream(Stream stream) { this.stream = stream; }
        public void WriteBytes(string s) { var b = Encoding.Latin1.GetBytes(s); stream.Write(b, 0, b.Length); }
        public void Flush() { stream.Flush(); }
    }

    public class DataInputStream : Java.Lang.Object
    {
        readonly Stream stream;
        public DataInputStream(Stream stream) { this.stream = stream; }

        int Next()
        {
            int b = stream.ReadByte();
            if (b < 0) throw new EOFException();
            return b;
        }

        /// <summary>Two bytes of length, then that many bytes of modified UTF-8.</summary>
        public string ReadUTF()
        {
            int length = Next() << 8 | Next();
            var bytes = new byte[length];
            for (int i = 0; i < length; i++) bytes[i] = (byte)Next();
            // Plain UTF-8 is used, so Java's modified UTF-8 forms for NUL and surrogates, and any
            // bad bytes, become U+FFFD instead of decoding or throwing UTFDataFormatException as
            // Java's readUTF does.
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>Bytes up to a line end, or null at the end of the stream.</summary>
        public string ReadLine()
        {
            var sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n') sb.Append((char)b);
            return b < 0 && sb.Length == 0 ? null : sb.ToString().TrimEnd('\r');
        }
    }
}

namespace Java.Util
{
    public class UUID : Java.Lang.Object
    {
        readonly System.Guid guid;
        UUID(System.Guid guid) { this.guid = guid; }
        public static UUID RandomUUID() { return new UUID(System.Guid.NewGuid()); }
        public override string ToString() { return guid.ToString(); }
    }
}
