/*
 * Appends text to a file under one process-wide lock, first creating the directory if needed and,
 * for a new file, writing an optional header.
 */
using System.IO;

public static class FileManager
{
    private static readonly object fileLock = new();

    public static void ExportFile(string content, string filePath, string fileName, string header = null)
    {
        string path = Path.Combine(filePath, fileName);
        lock (fileLock)
        {
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            // The header is written only when the file does not yet exist, so later calls append
            // without repeating it.
            if (!File.Exists(path) && header != null)
            {
                if (!header.EndsWith("\n"))
                    header += System.Environment.NewLine;

                File.WriteAllText(path, header);
            }

            // Ensures each entry ends with a line break so separate calls do not run together.
            if (!content.EndsWith("\n"))
                content += System.Environment.NewLine;

            File.AppendAllText(path, content);
        }
    }
}
