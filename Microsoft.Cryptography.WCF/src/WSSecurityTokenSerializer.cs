/*
 * Token serializer that reads tokens as the standard WS-Security serializer does. It swaps any
 * X.509 token it reads for the library's own X509SecurityToken, keeping the certificate and id.
 * Both token managers wrap their base serializer in it.
 */
using System.IdentityModel.Policy;
using System.Xml;
using System.IdentityModel.Selectors;
using System.ServiceModel.Security.Tokens;
using System.IdentityModel.Tokens;
using System.ServiceModel.Security;


namespace Microsoft.Cryptography.WCF
{
    public class WSSecurityTokenSerializer : System.ServiceModel.Security.WSSecurityTokenSerializer
    {
        /// <summary>
        /// Only the security version and the BSP attribute flag are copied from the serializer
        /// being replaced; other settings of that instance are not carried over.
        /// </summary>
        public WSSecurityTokenSerializer(System.ServiceModel.Security.WSSecurityTokenSerializer serializer)
            : base(serializer.SecurityVersion, serializer.EmitBspRequiredAttributes)
        { }

        /// <summary>
        /// Replace the default X509SecurityToken with a Microsoft.Cryptography.WCF.X509SecurityToken
        /// </summary>
        protected override SecurityToken ReadTokenCore(XmlReader reader, SecurityTokenResolver tokenResolver)
        {
            SecurityToken token = base.ReadTokenCore(reader, tokenResolver);
            if (token is System.IdentityModel.Tokens.X509SecurityToken)
            {
                // Keeping the certificate and the Id lets the new token still match references to
                // it by local id.
                return new Microsoft.Cryptography.WCF.X509SecurityToken(((System.IdentityModel.Tokens.X509SecurityToken)token).Certificate, ((System.IdentityModel.Tokens.X509SecurityToken)token).Id);
            }
            else
            {
                return token;
            }
        }
    }
}
