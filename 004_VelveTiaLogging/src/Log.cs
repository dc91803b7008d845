namespace VelveTia.Logging
{
    public static class Log
    {
        public static void LogUseFile(string content, string fileName)
        {
    
        }
    }
}
