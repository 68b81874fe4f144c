// Stand-in for the Java runtime types that the app calls (Java.Lang, Java.IO, Java.Util), over .NET's own.
using System;
using System.IO;
using System.Linq;

namespace Java.Lang
{
    /// <summary>The root of the Java types; it also boxes a .NET value, as Xamarin does for a view's Tag.</summary>
    public class Object : IDisposable
    {
        readonly object value;

        public Object() { }
        Object(object value) { this.value = value; }

        public static implicit operator Object(int value) => new Object(value);
        public static implicit operator Object(string value) => new Object(value);
        public static explicit operator int(Object o) => (int)o.value;

        public override string ToString() => value?.ToString() ?? base.ToString();
        public void Dispose() { }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }

    public class Runtime : Object
    {
        static readonly Runtime runtime = new Runtime();
        public static Runtime GetRuntime() => runtime;
        public long TotalMemory() => GC.GetGCMemoryInfo().HeapSizeBytes;
        /// <summary>
        /// FreeMemory gives the heap's fragmented bytes and MaxMemory the memory the runtime may
        /// use, which are not the values Java's Runtime reports.
        /// </summary>
        public long FreeMemory() => GC.GetGCMemoryInfo().FragmentedBytes;
        public long MaxMemory() => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        readonly string path;

        public File(string path) { this.path = path ?? throw new NullReferenceException("path"); }
        /// <summary>
        /// A null parent throws here, where Java builds the file from the child path alone.
        /// </summary>
        public File(File parent, string child) { path = Path.Combine(parent.path, child); }

        public string AbsolutePath => Path.GetFullPath(path);
        public bool IsDirectory => Directory.Exists(path);
        public bool Exists() => System.IO.File.Exists(path) || Directory.Exists(path);
        public bool Mkdirs() { if (Exists()) return false; Directory.CreateDirectory(path); return true; }
        public string[] List() => IsDirectory ? Directory.GetFileSystemEntries(path).Select(Path.GetFileName).ToArray() : null;

        public bool Delete()
        {
            if (System.IO.File.Exists(path)) { System.IO.File.Delete(path); return true; }
            if (Directory.Exists(path) && Directory.GetFileSystemEntries(path).Length == 0) { Directory.Delete(path); return true; }
            return false;
        }

        public override string ToString() => path;
    }

    /// <summary>Opens (and empties) the file at once, as Java does; each write goes in at the stream's own position.</summary>
    public class FileOutputStream : Java.Lang.Object
    {
        readonly string path;
        long position;

        public FileOutputStream(string path)
        {
            this.path = path;
            try { System.IO.File.Create(path).Dispose(); }
            catch (System.Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                throw new FileNotFoundException(path + ": " + e.Message);
            }
        }

        public void Write(byte[] buffer)
        {
            if (buffer.Length == 0) return;
            using var s = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
            s.Position = position;
            s.Write(buffer);
            position += buffer.Length;
        }

        /// <summary>
        /// Closing does nothing, so later writes still reach the file, while Java throws an
        /// IOException for a write after close.
        /// </summary>
        public void Close() { }
    }

    public class ByteArrayOutputStream : Java.Lang.Object
    {
        readonly MemoryStream bytes = new MemoryStream();
        /// <summary>
        /// No write method exists, so the array is always empty.
        /// </summary>
        public byte[] ToByteArray() => bytes.ToArray();
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language) { Language = language; }
        public string Language { get; }
    }
}

namespace Java.Nio { internal class NamespaceAnchor { } }
namespace Java.Interop { internal class NamespaceAnchor { } }
