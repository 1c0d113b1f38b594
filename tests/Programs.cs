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
        /// The output folder of a numbered part, in the same configuration as the tests.
        /// </summary>
        public static string OutputFolder(string part)
        {
            string tests = Path.Combine("tests", "bin");
            return AppDomain.CurrentDomain.BaseDirectory.Replace(tests, Path.Combine(part, "bin"));
        }

        public static Process Start(string part, string fileName, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = OutputFolder(part),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            return Process.Start(info);
        }
    }
}
