using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.ServiceModel.Security.Tokens;


namespace Microsoft.Cryptography.WCF
{
    /// <summary>
    /// Server side token manager that pins the service certificate for outgoing signatures and
    /// incoming key exchange, and installs the local token serializer.
    /// </summary>
    public class ServiceCredentialsSecurityTokenManager : System.ServiceModel.Security.ServiceCredentialsSecurityTokenManager
    {
        ServiceCredentials _credentials;

        public ServiceCredentialsSecurityTokenManager(ServiceCredentials parent)
            : base(parent)
        {
            _credentials = parent;
        }

        #region ServiceModel.Security.SecurityTokenManager abstraction
        public override SecurityTokenSerializer CreateSecurityTokenSerializer(SecurityTokenVersion version)
        {
            SecurityTokenSerializer baseSerializer = base.CreateSecurityTokenSerializer(version);
            // Only a WS serializer is replaced, so that tokens read from incoming messages become
            // this namespace's X509SecurityToken; any other serializer is kept as it is.
            if (baseSerializer is System.ServiceModel.Security.WSSecurityTokenSerializer)
            {
                return new Microsoft.Cryptography.WCF.WSSecurityTokenSerializer((System.ServiceModel.Security.WSSecurityTokenSerializer)baseSerializer);
            }
            else
                return baseSerializer;
        }

        /// <summary>
        /// We can set the actual certificates that are to be used for encrypting or for signing by overriding 
        /// ServiceModel.ServiceCredentialsSecurityTokenManager and its implementation of the CreateSecurityTokenProvider().
        /// Since the default implementation returns the _credentials.ServiceCertificate.Certificate depending in which store
        /// the original certificate was found.
        /// Thats not always what we want, especially since we might want to exchange encrypted messages even if the certificate is not located in the Service Store.
        /// </summary>
        public override SecurityTokenProvider CreateSecurityTokenProvider(SecurityTokenRequirement tokenRequirement)
        {
            SecurityTokenProvider tokenProvider = null;

            // if the message contains a "X509Certificate" token, we want to set exactly the certificate returned by _credentials.ServiceCertificate.Certificate
            // as the certificate used for signing and for encryption (last token in the binding pipe).
            if (tokenRequirement.TokenType == SecurityTokenTypes.X509Certificate)
            {
                // Read only for X509 requirements, where the message direction property is
                // expected to be present.
                MessageDirection direction = tokenRequirement.GetProperty<MessageDirection>(ServiceModelSecurityTokenRequirement.MessageDirectionProperty);
                // Outgoing messages only get a pinned provider for signing; other outgoing key
                // usages fall through to the base.
                if (direction == MessageDirection.Output)
                {
                    // The message we get w/ those properties should be the same tspTokenProvider which is used for signing...
                    if (tokenRequirement.KeyUsage == SecurityKeyUsage.Signature)
                    {
                        // .. and its certificate is ServiceCredentials.ServiceCertificate
                        tokenProvider = new X509SecurityTokenProvider(_credentials.ServiceCertificate.Certificate);
                    }
                }
                else // called when the incoming message is verified
                {
                    // For incoming messages only the exchange key, the one used to decrypt, is
                    // pinned to the service certificate; incoming signature checks fall through to
                    // the base.
                    if (tokenRequirement.KeyUsage == SecurityKeyUsage.Exchange)
                    {
                        tokenProvider = new X509SecurityTokenProvider(_credentials.ServiceCertificate.Certificate);
                    }
                }
            }
            // Every requirement not matched above keeps the default behaviour, so the method never
            // returns null because of this override.
            if (tokenProvider == null)
            {
                tokenProvider = base.CreateSecurityTokenProvider(tokenRequirement);
            }
            return tokenProvider;
        }
        #endregion
    }
}
