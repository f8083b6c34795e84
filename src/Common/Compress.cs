using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// Packs named entries into a zip archive held in memory, and unpacks them again.
/// </summary>
public static class Compress
{
    /// <summary>
    /// Each value is an entry's content: bytes, or text stored as UTF-8. Null values are left out.
    /// </summary>
    public static byte[] Zip(Dictionary<string, object> files)
    {
        using (var memory = new MemoryStream())
        {
            using (var archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
            {
                foreach (KeyValuePair<string, object> file in files)
                {
                    byte[] bytes = file.Value as byte[] ?? (file.Value is string text ? Encoding.UTF8.GetBytes(text) : null);
                    if (bytes == null)
                    {
                        continue;
                    }

                    ZipArchiveEntry entry = archive.CreateEntry(file.Key, CompressionLevel.Optimal);
                    using (Stream stream = entry.Open())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            return memory.ToArray();
        }
    }

    /// <summary>
    /// With a filter only the entry of that name is read. A damaged archive throws.
    /// </summary>
    public static Dictionary<string, byte[]> Unzip(byte[] zip, string filter)
    {
        var files = new Dictionary<string, byte[]>();
        using (var archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
        {
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                if (filter != null && entry.FullName != filter)
                {
                    continue;
                }

                using (Stream stream = entry.Open())
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    files[entry.FullName] = memory.ToArray();
                }
            }
        }
        return files;
    }
}
