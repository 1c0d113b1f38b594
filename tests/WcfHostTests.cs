/*
 * Starts the built sample host as a separate process and calls its SayHelloWorld service over
 * WS-HTTP with message security, using X.509 certificates from the current user's stores. The host
 * is killed whatever happens, and its captured output must show the quit prompt and no exception.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Threading;
using Microsoft.Cryptography.Samples.WCF;
using Xunit;

namespace Microsoft.Cryptography.Tests
{
    public class WcfHostTests
    {
        [Fact]
        public void HostAnswersHelloWorldToClientCertificate()
        {
            // On a terminal, so that Console.ReadKey waits; standard input stays open until the end.
            using (Process host = Programs.Start("Microsoft.Cryptography.Samples.WCFService01Host", "script",
                "-qfec \"mono Microsoft.Cryptography.Samples.WCFService01Host.exe\" /dev/null"))
            {
                try
                {
                    // The service is only called once something accepts connections on its port.
                    WaitForPort(8731);
                    WSHttpBinding binding = new WSHttpBinding(SecurityMode.Message);
                    binding.Security.Message.ClientCredentialType = MessageCredentialType.Certificate;
                    // Without negotiation the client needs the service certificate in advance,
                    // which the TrustedPeople lookup below supplies.
                    binding.Security.Message.NegotiateServiceCredential = false;
                    binding.Security.Message.EstablishSecurityContext = false;
                    EndpointAddress address = new EndpointAddress(new Uri("http://localhost:8731/SayHelloWorldService"),
                        EndpointIdentity.CreateDnsIdentity("WcfService01"));
                    ChannelFactory<ISayHelloWorldService> factory = new ChannelFactory<ISayHelloWorldService>(binding, address);
                    factory.Credentials.ClientCertificate.SetCertificate(StoreLocation.CurrentUser, StoreName.My, X509FindType.FindBySubjectName, "TestUser01");
                    factory.Credentials.ServiceCertificate.SetDefaultCertificate(StoreLocation.CurrentUser, StoreName.TrustedPeople, X509FindType.FindBySubjectName, "WcfService01");

                    Assert.Equal("Hello World", factory.CreateChannel().SayHelloWorld());
                }
                finally
                {
                    // Killed in finally so a failed call doesn't leave the host running; its
                    // output can then be read to the end.
                    host.Kill();
                }
                string output = host.StandardOutput.ReadToEnd();
                Assert.Contains("Press any key to quit program...", output);
                Assert.DoesNotContain("Exception", output);
            }
        }

        static void WaitForPort(int port)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    // A refused connection sleeps 100 ms and retries; the filter stops catching
                    // once i reaches 300, so after about 30 seconds the SocketException fails the
                    // test.
                    using (new TcpClient("localhost", port)) return;
                }
                catch (SocketException) when (i < 300)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
