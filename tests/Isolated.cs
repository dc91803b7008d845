using System;
using System.IO;

namespace VelveTia.Tests
{
    /// <summary>
    /// Runs code as a separate program would: in a new AppDomain whose base folder holds copies of
    /// the test assemblies and the program's config files, so each run starts the libraries afresh.
    /// </summary>
    public static class Isolated
    {
        public static string NewProgram(params string[] nameAndText)
        {
            string dir = Path.Combine(Path.GetTempPath(), "velvetia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                File.Copy(dll, Path.Combine(dir, Path.GetFileName(dll)));
            }
            for (int i = 0; i < nameAndText.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(dir, nameAndText[i]), nameAndText[i + 1]);
            }
            return dir;
        }

        /// <summary>
        /// Runs action in the program folder with program.exe.config as its app.config, hands it
        /// the data pairs, returns what it stored under "result", and unloads the domain.
        /// </summary>
        public static object Run(string dir, CrossAppDomainDelegate action, params object[] data)
        {
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = dir,
                ConfigurationFile = Path.Combine(dir, "program.exe.config")
            };
            AppDomain domain = AppDomain.CreateDomain("program-" + Guid.NewGuid().ToString("N"), null, setup);
            try
            {
                for (int i = 0; i < data.Length; i += 2)
                {
                    domain.SetData((string)data[i], data[i + 1]);
                }
                domain.DoCallBack(action);
                return domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public static T Data<T>(string name)
        {
            return (T)AppDomain.CurrentDomain.GetData(name);
        }

        public static void Result(object value)
        {
            AppDomain.CurrentDomain.SetData("result", value);
        }
    }
}
