/*
 * Defines a WCF contract exposing one operation that returns a string.
 */
using System.ServiceModel;

namespace Microsoft.Cryptography.Samples.WCF
{
    [ServiceContract]
    public interface ISayHelloWorldService
    {
        [OperationContract]
        string SayHelloWorld();
    }
}
