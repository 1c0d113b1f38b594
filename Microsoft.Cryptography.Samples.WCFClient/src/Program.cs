/*
 * Calls a hello-world service once from the console after wrapping two parts of its message
 * security. The generated client's binding must be a WSHttpBinding or a BasicHttpBinding,
 * otherwise an exception is thrown. For either type, the binding's algorithm suite is replaced by
 * a wrapper built around the original. The endpoint's ClientCredentials behavior is found, its
 * certificate is printed, and the behavior is replaced by a wrapper built from it. Both
 * replacements happen before SayHelloWorld, the first call that uses the channel. Any exception is
 * printed, and the program then waits for a key.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;

using Microsoft.Cryptography.Samples.WCF.WcfService01;
using Wrappers = Microsoft.Cryptography.WCF;


namespace Microsoft.Cryptography.Samples.WCF {

    class Program {

        static void Main(string[] args) {
            try {
                SayHelloWorldServiceClient wcfClient = new SayHelloWorldServiceClient();

                Binding binding = wcfClient.Endpoint.Binding;
                if(binding is WSHttpBinding) {
                    MessageSecurityOverHttp bindingSecurity = ((WSHttpBinding)binding).Security.Message;
                    SecurityAlgorithmSuite secureAlgSuiteOriginal = bindingSecurity.AlgorithmSuite;
                    // The wrapper goes onto the same binding object the endpoint holds, so the
                    // service call uses it.
                    bindingSecurity.AlgorithmSuite = new Wrappers.SecurityAlgorithmSuiteWrapper(secureAlgSuiteOriginal);
                }
                else if(binding is BasicHttpBinding) {
                    BasicHttpMessageSecurity bindingSecurity = ((BasicHttpBinding)binding).Security.Message;
                    SecurityAlgorithmSuite secureAlgSuiteOriginal = bindingSecurity.AlgorithmSuite;
                    bindingSecurity.AlgorithmSuite = new Wrappers.SecurityAlgorithmSuiteWrapper(secureAlgSuiteOriginal);
                }
                else
                    throw new Exception("This client only supports the bindings 'System.ServiceModel.WSHttpBinding' and 'System.ServiceModel.BasicHttpBinding'.");

                ClientCredentials orgClientCritentials = null;
                // If several ClientCredentials behaviors are present, the loop keeps the last one.
                foreach(IEndpointBehavior behavior in wcfClient.ChannelFactory.Endpoint.Behaviors) {
                    if(behavior is ClientCredentials)
                        orgClientCritentials = (ClientCredentials)behavior;
                }

                if(orgClientCritentials == null) {
                    orgClientCritentials = new ClientCredentials();
                }

                Console.WriteLine("Client Certificate (Thumbprint): {0}", orgClientCritentials.ClientCertificate.Certificate.Thumbprint);
                Console.WriteLine("Client Certificate (PublicKey): {0}", orgClientCritentials.ClientCertificate.Certificate.GetPublicKeyString());
                Console.WriteLine("Client Certificate (HasPrivateKey): {0}", orgClientCritentials.ClientCertificate.Certificate.HasPrivateKey);
                // ToXmlString(false) exports only the public key parameters.
                Console.WriteLine("Client Certificate (PrivateKey): {0}",
                                  orgClientCritentials.ClientCertificate.Certificate.PrivateKey != null ? orgClientCritentials.ClientCertificate.Certificate.PrivateKey.ToXmlString(false) : "<NULL>");

                // Removing the original first leaves the wrapper, built from that original, as the
                // endpoint's credentials behavior.
                wcfClient.ChannelFactory.Endpoint.Behaviors.Remove<ClientCredentials>();
                wcfClient.ChannelFactory.Endpoint.Behaviors.Add(new Wrappers.ClientCredentials(orgClientCritentials));

                Console.WriteLine(wcfClient.SayHelloWorld());
            }
            catch(Exception e) {
                // This also catches the unsupported-binding exception, so the key prompt below is
                // still reached.
                Console.WriteLine(e);
            }
            Console.WriteLine();
            Console.WriteLine("Press any key to quit program...");
            Console.ReadKey();
        }
    }
}
