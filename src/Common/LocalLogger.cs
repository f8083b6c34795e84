using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Writes log lines to a text file under the game's data folder, e.g. "logs/main.txt". Loggers
/// made for the same path share one open file.
/// </summary>
public class LocalLogger : ILogHandler
{
    static readonly Dictionary<string, StreamWriter> writers = new Dictionary<string, StreamWriter>();

    readonly StreamWriter writer;
    readonly string prefix;

    LocalLogger(StreamWriter writer, string prefix)
    {
        this.writer = writer;
        this.prefix = string.IsNullOrEmpty(prefix) ? "" : "[" + prefix + "] ";
    }

    /// <summary>
    /// Without append the file is emptied first; with it, lines are added after what the file
    /// already holds. The prefix starts every line.
    /// </summary>
    public static ILogger Create(string path, bool append = false, string prefix = null)
    {
        string fullPath = Path.GetFullPath(Path.Combine(Application.persistentDataPath, path));

        StreamWriter writer;
        lock (writers)
        {
            if (!writers.TryGetValue(fullPath, out writer))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                var stream = new FileStream(fullPath, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                writer = new StreamWriter(stream) { AutoFlush = true };
                writers[fullPath] = writer;
            }
            else if (!append)
            {
                writer.BaseStream.SetLength(0);
            }
        }

        return new Logger(new LocalLogger(writer, prefix));
    }

    public void LogFormat(LogType logType, Object context, string format, params object[] args)
    {
        string text = args == null || args.Length == 0 ? format : string.Format(format, args);
        Write(logType, text);
    }

    public void LogException(Exception exception, Object context)
    {
        Write(LogType.Exception, exception.ToString());
    }

    void Write(LogType logType, string text)
    {
        lock (writer)
        {
            writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-9} {2}{3}", DateTime.Now, logType, prefix, text);
        }
    }
}
