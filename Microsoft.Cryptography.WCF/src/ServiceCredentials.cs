/*
 * Service credential type whose token manager is the custom
 * ServiceCredentialsSecurityTokenManager, built on a clone of this instance rather than on the
 * instance itself.
 */
using System.IdentityModel.Selectors;
using System.ServiceModel.Description;

namespace Microsoft.Cryptography.WCF
{
    public class ServiceCredentials : System.ServiceModel.Description.ServiceCredentials
    {
        public ServiceCredentials()
            : base()
        { }

        protected ServiceCredentials(ServiceCredentials credentials)
            : base(credentials)
        { }

        public override SecurityTokenManager CreateSecurityTokenManager()
        {
            return new ServiceCredentialsSecurityTokenManager((ServiceCredentials)this.Clone());
        }

        protected override System.ServiceModel.Description.ServiceCredentials CloneCore()
        {
            // The clone must be this subclass, because the cast in CreateSecurityTokenManager
            // depends on it.
            return new ServiceCredentials(this);
        }
    }
}
