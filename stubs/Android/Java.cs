// Stand-in for Mono.Android's Java.Lang, Java.IO and Java.Util: plain replacements over the BCL; the Java.IO classes read and write real files.
using System;
using System.IO;

namespace Java.Lang
{
    public class Object
    {
        internal object Value;

        public static explicit operator int(Object o) => (int)o.Value;
    }

    public interface ICharSequence
    {
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action handler;

        public Runnable(Action handler)
        {
            this.handler = handler;
        }

        public void Run() => handler();
    }

    public class Throwable : Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public void PrintStackTrace() => Console.Error.WriteLine(GetType().FullName + ": " + Message + Environment.NewLine + StackTrace);
    }

    public class RuntimeException : Throwable
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Throwable
    {
        public IOException(string message) : base(message)
        {
        }

        // Runs a System.IO call and reports its failure as Java does.
        internal static T Wrap<T>(Func<T> io)
        {
            try
            {
                return io();
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                throw new IOException(e.Message);
            }
        }

        internal static void Wrap(Action io) => Wrap(() =>
        {
            io();
            return 0;
        });
    }

    public class File : Java.Lang.Object
    {
        internal readonly string Path;

        public File(string pathname)
        {
            Path = pathname;
        }

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public bool CreateNewFile() => IOException.Wrap(() =>
        {
            if (Exists())
            {
                return false;
            }
            new FileStream(Path, FileMode.CreateNew).Dispose();
            return true;
        });
    }

    public abstract class Writer : Java.Lang.Object
    {
        internal abstract void Write(string s);

        public virtual void Close()
        {
        }

        public Writer Append(string csq)
        {
            Write(csq);
            return this;
        }
    }

    public class FileWriter : Writer
    {
        readonly StreamWriter writer;

        public FileWriter(File file, bool append)
        {
            writer = IOException.Wrap(() => new StreamWriter(new FileStream(file.Path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite)));
        }

        internal override void Write(string s) => IOException.Wrap(() => writer.Write(s));

        public override void Close() => IOException.Wrap(writer.Dispose);
    }

    public class BufferedWriter : Writer
    {
        readonly Writer @out;

        /// <summary>
        /// No buffer is kept here: each write goes straight to the wrapped writer, where Java's
        /// BufferedWriter holds text until its buffer fills, is flushed or is closed.
        /// </summary>
        public BufferedWriter(Writer @out)
        {
            this.@out = @out;
        }

        internal override void Write(string s) => @out.Write(s);

        public void NewLine() => @out.Write("\n");

        public override void Close() => @out.Close();
    }

    public abstract class Reader : Java.Lang.Object
    {
        internal abstract string ReadLineCore();

        public virtual void Close()
        {
        }
    }

    public class FileReader : Reader
    {
        readonly StreamReader reader;

        public FileReader(File file)
        {
            // A missing file raises Java.IO.IOException here, where Java's FileReader throws
            // FileNotFoundException, a subclass of IOException.
            reader = IOException.Wrap(() => new StreamReader(new FileStream(file.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)));
        }

        internal override string ReadLineCore() => IOException.Wrap(() => reader.ReadLine());

        public override void Close() => IOException.Wrap(reader.Dispose);
    }

    public class BufferedReader : Reader
    {
        readonly Reader @in;

        public BufferedReader(Reader @in)
        {
            this.@in = @in;
        }

        internal override string ReadLineCore() => @in.ReadLineCore();

        public string ReadLine() => ReadLineCore();

        public override void Close() => @in.Close();
    }
}

namespace Java.Util
{
    public class Placeholder
    {
    }
}
