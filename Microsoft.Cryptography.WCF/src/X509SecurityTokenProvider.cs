using System;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Security.Cryptography.X509Certificates;

namespace Microsoft.Cryptography.WCF
{
    /// <summary>
    /// Signing and Verifying in WCF is done by the SecurityTokenManager. The default implementation however
    /// selects the first illegatl certificate that it can find in a certificate store as the token provider and
    /// since the certificate is selected by Store/Name/SearchCriteria, we are not always able to set the actual
    /// certificate to be used for verifying or signing.
    /// 
    /// </summary>
    public class X509SecurityTokenProvider : System.IdentityModel.Selectors.X509SecurityTokenProvider
    {
        /// <summary>
        /// Used by the token managers to pin the exact configured certificate instead of a store
        /// search.
        /// </summary>
        public X509SecurityTokenProvider(X509Certificate2 cert)
            : base(cert)
        { }

        /// <summary>
        /// Store based lookup is passed through unchanged; the token returned still comes from
        /// GetTokenCore.
        /// </summary>
        public X509SecurityTokenProvider(StoreLocation location, StoreName name, X509FindType findType, object findValue)
            : base(location, name, findType, findValue)
        { }

        // Returns our own X509SecurityToken for the certificate of this provider.
        protected override SecurityToken GetTokenCore(TimeSpan timeout)
        {
            // Wrapping the certificate in this namespace's token makes its SecurityKeys use the
            // local X509AsymmetricSecurityKey for signing and verifying.
            return new X509SecurityToken(Certificate);
        }
    }
}
