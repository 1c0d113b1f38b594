/*
 * Implements the contract by returning a fixed greeting; any exception is logged to console, trace
 * and debug output, then rethrown.
 */
#define DEBUG
#define TRACE
using System;
using System.Diagnostics;
using System.ServiceModel;

namespace Microsoft.Cryptography.Samples.WCF
{
    public class SayHelloWorldService : ISayHelloWorldService
    {
        public string SayHelloWorld()
        {
            try
            {
                return "Hello World";
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // The defines at the top keep these Trace and Debug calls compiled in every build
                // configuration.
                Trace.WriteLine(e.ToString());
                Debug.WriteLine(e.ToString());
                throw;
            }
        }
    }
}
