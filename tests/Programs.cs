using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.Cryptography.Tests
{
    /// <summary>
    /// Finds the built programs next to this test project and starts them under Mono.
    /// </summary>
    static class Programs
    {
        /// <summary>
        /// The output folder of a project, in the same configuration as the tests.
        /// </summary>
        public static string OutputFolder(string project)
        {
            string tests = Path.Combine("tests", "bin");
            return AppDomain.CurrentDomain.BaseDirectory.Replace(tests, Path.Combine(project, "bin"));
        }

        public static Process Start(string project, string fileName, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = OutputFolder(project),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            return Process.Start(info);
        }
    }
}
