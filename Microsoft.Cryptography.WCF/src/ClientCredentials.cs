/*
 * Client credential type that keeps its own subclass through cloning. It gives WCF the custom
 * token manager, which picks certificates by message direction and key usage.
 */
using System.IdentityModel.Selectors;
using System.ServiceModel.Description;

namespace Microsoft.Cryptography.WCF
{
    public class ClientCredentials : System.ServiceModel.Description.ClientCredentials
    {
        public ClientCredentials()
            : base()
        { }

        public ClientCredentials(System.ServiceModel.Description.ClientCredentials other)
            : base(other)
        { }

        /// <summary>
        /// Returning this subclass rather than the base type means any clone still creates the
        /// custom token manager below.
        /// </summary>
        protected override System.ServiceModel.Description.ClientCredentials CloneCore()
        {
            return new ClientCredentials(this);
        }

        public override SecurityTokenManager CreateSecurityTokenManager()
        {
            return new ClientCredentialsSecurityTokenManager(this);
        }
    }
}
