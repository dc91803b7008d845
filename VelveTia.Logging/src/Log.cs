/*
 * Appends text to a file and first creates its directory when missing; no newline is added, so
 * callers must supply their own separators.
 */
using System.IO;

namespace VelveTia.Logging
{
    public static class Log
    {
        public static void LogUseFile(string content, string fileName)
        {
            string path = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            File.AppendAllText(fileName, content);
        }
    }
}
