using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.ServiceModel.Security;
using System.ServiceModel.Security.Tokens;
using System.ServiceModel.Description;

namespace Microsoft.Cryptography.WCF
{
    /// <summary>
    /// Client side token manager that pins the client certificate and the configured service
    /// certificate for each direction and key usage.
    /// </summary>
    public class ClientCredentialsSecurityTokenManager : System.ServiceModel.ClientCredentialsSecurityTokenManager
    {
        ClientCredentials _credentials;

        public ClientCredentialsSecurityTokenManager(ClientCredentials credentials)
            : base(credentials)
        {
            _credentials = credentials;
        }

        #region ServiceModel.Security.SecurityTokenManager abstraction
        public override SecurityTokenSerializer CreateSecurityTokenSerializer(SecurityTokenVersion version)
        {
            SecurityTokenSerializer baseSerializer = base.CreateSecurityTokenSerializer(version);
            // As on the service side, only a WS serializer is swapped, so tokens read by the
            // client are converted as well.
            if (baseSerializer is System.ServiceModel.Security.WSSecurityTokenSerializer)
            {
                return new Microsoft.Cryptography.WCF.WSSecurityTokenSerializer((System.ServiceModel.Security.WSSecurityTokenSerializer)baseSerializer);
            }
            else
                return baseSerializer;
        }

        /// <summary>
        /// We can set the actual certificates that are to be used for encrypting or for signing by overriding 
        /// ServiceModel.ClientCredentialsSecurityTokenManager and its implementation of the CreateSecurityTokenProvider().
        /// Since the default implementation returns the _credentials.ClientCertificate.Certificate depending in which store
        /// the original certificate was found.
        /// Thats not always what we want, especially since we might want to exchange encrypted messages even if the certificate is not located in the Client Store.
        /// </summary>
        public override SecurityTokenProvider CreateSecurityTokenProvider(SecurityTokenRequirement tokenRequirement)
        {
            SecurityTokenProvider tokenProvider = null;

            // if the message contains a "X509Certificate" token, we want to set exactly the certificate returned by _credentials.ClientCertificate.Certificate
            // as the certificate used for signing and for encryption (last token in the binding pipe).
            if (tokenRequirement.TokenType == SecurityTokenTypes.X509Certificate)
            {
                MessageDirection direction = tokenRequirement.GetProperty<MessageDirection>(ServiceModelSecurityTokenRequirement.MessageDirectionProperty);
                // Outgoing: sign with the client certificate and encrypt to the service's default
                // certificate.
                if (direction == MessageDirection.Output)
                {
                    // The message we get w/ those properties should be the same tspTokenProvider which is used for signing...
                    if (tokenRequirement.KeyUsage == SecurityKeyUsage.Signature)
                    {
                        // .. and its certificate is ClientCredentials.ClientCertificate
                        tokenProvider = new X509SecurityTokenProvider(_credentials.ClientCertificate.Certificate);
                    }

                    // ... or is used for encrypting ...
                    else if (tokenRequirement.KeyUsage == SecurityKeyUsage.Exchange)
                    {
                        // ... and its certificate is ClientCredentials.ServiceCertificate.DefaultCertificate
                        tokenProvider = new X509SecurityTokenProvider(_credentials.ServiceCertificate.DefaultCertificate);
                    }
                }
                else  // called when the incoming message is verified
                {
                    // Incoming: decrypt with the client certificate and verify signatures with the
                    // service's default certificate.
                    if (tokenRequirement.KeyUsage == SecurityKeyUsage.Exchange)
                    {
                        tokenProvider = new X509SecurityTokenProvider(_credentials.ClientCertificate.Certificate);
                    }
                    else if (tokenRequirement.KeyUsage == SecurityKeyUsage.Signature)
                    {
                        tokenProvider = new X509SecurityTokenProvider(_credentials.ServiceCertificate.DefaultCertificate);
                    }
                }
            }
            // Requirements not handled above, including non X509 token types, use the base
            // provider.
            if (tokenProvider == null)
            {
                tokenProvider = base.CreateSecurityTokenProvider(tokenRequirement);
            }
            return tokenProvider;
        }
        #endregion
    }
}
