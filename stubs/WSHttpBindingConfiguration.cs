// Stand-in for Mono 6.8's <wsHttpBinding> configuration reader, whose
// WSHttpBindingElement.OnApplyConfiguration throws NotImplementedException, so that a named binding
// configuration cannot be read. Registered under <bindingExtensions> in the App.configs of the host
// and the client; it applies the <security> settings and still makes a real WSHttpBinding.
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Microsoft.Cryptography.Samples.Stubs
{
    public class WSHttpBindingElement : System.ServiceModel.Configuration.WSHttpBindingElement
    {
        protected override void OnApplyConfiguration(Binding binding)
        {
            WSHttpSecurity security = ((WSHttpBinding)binding).Security;
            security.Mode = Security.Mode;
            security.Message.ClientCredentialType = Security.Message.ClientCredentialType;
            security.Message.NegotiateServiceCredential = Security.Message.NegotiateServiceCredential;
            security.Message.EstablishSecurityContext = Security.Message.EstablishSecurityContext;
        }
    }

    public class WSHttpBindingCollectionElement : StandardBindingCollectionElement<WSHttpBinding, WSHttpBindingElement>
    {
    }
}
