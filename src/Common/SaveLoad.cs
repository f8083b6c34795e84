using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads and writes the game's files under its data folder (settings/, stats/, spacepedia/,
/// saves/). Paths are relative to that folder. Every call reports through its callback.
/// </summary>
public class SaveLoad
{
    public enum Outcome
    {
        Success,
        Failure,
        Pending,
    }

    public static SaveLoad instance { get; } = new SaveLoad();

    static string FullPath(string path)
    {
        return Path.Combine(Application.persistentDataPath, path);
    }

    public void SaveBytes(string path, byte[] bytes, Action<Outcome> onOutcome)
    {
        onOutcome(Write(path, bytes, true));
    }

    /// <summary>
    /// With flush the file is forced onto the disk before the callback runs; without it the
    /// system may still hold it in its cache.
    /// </summary>
    public void SaveString(string path, string data, Action<Outcome> onOutcome, bool flush = true)
    {
        onOutcome(data == null ? Outcome.Failure : Write(path, Encoding.UTF8.GetBytes(data), flush));
    }

    public void LoadBytes(string path, Action<Outcome, byte[]> onOutcome)
    {
        byte[] bytes = Read(path);
        onOutcome(bytes != null ? Outcome.Success : Outcome.Failure, bytes);
    }

    public void LoadString(string path, Action<Outcome, string> onOutcome)
    {
        byte[] bytes = Read(path);
        onOutcome(bytes != null ? Outcome.Success : Outcome.Failure, bytes != null ? Encoding.UTF8.GetString(bytes) : null);
    }

    public void Delete(string path, Action<Outcome> onOutcome)
    {
        string fullPath = FullPath(path);
        try
        {
            if (!File.Exists(fullPath))
            {
                onOutcome(Outcome.Failure);
                return;
            }
            File.Delete(fullPath);
        }
        catch (Exception e)
        {
            Debug.LogWarningFormat("Could not delete '{0}': {1}", path, e.Message);
            onOutcome(Outcome.Failure);
            return;
        }
        onOutcome(Outcome.Success);
    }

    /// <summary>
    /// Gives the names (not paths) of the files and of the folders inside the folder, which is
    /// created when it does not exist yet; newest first, so the first save listed is the latest.
    /// </summary>
    public void GetFolderContents(string path, Action<Outcome, string[], string[]> onOutcome)
    {
        string[] files;
        string[] dirs;
        try
        {
            string fullPath = FullPath(path);
            Directory.CreateDirectory(fullPath);
            files = Directory.GetFiles(fullPath).OrderByDescending(File.GetLastWriteTimeUtc).Select(Path.GetFileName).ToArray();
            dirs = Directory.GetDirectories(fullPath).OrderByDescending(Directory.GetLastWriteTimeUtc).Select(Path.GetFileName).ToArray();
        }
        catch (Exception e)
        {
            Debug.LogWarningFormat("Could not list '{0}': {1}", path, e.Message);
            onOutcome(Outcome.Failure, new string[0], new string[0]);
            return;
        }
        onOutcome(Outcome.Success, files, dirs);
    }

    static Outcome Write(string path, byte[] bytes, bool flush)
    {
        if (bytes == null)
        {
            return Outcome.Failure;
        }

        string fullPath = FullPath(path);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            using (var stream = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
            {
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush(flush);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarningFormat("Could not write '{0}': {1}", path, e.Message);
            return Outcome.Failure;
        }
        return Outcome.Success;
    }

    static byte[] Read(string path)
    {
        string fullPath = FullPath(path);
        try
        {
            return File.Exists(fullPath) ? File.ReadAllBytes(fullPath) : null;
        }
        catch (Exception e)
        {
            Debug.LogWarningFormat("Could not read '{0}': {1}", path, e.Message);
            return null;
        }
    }
}
