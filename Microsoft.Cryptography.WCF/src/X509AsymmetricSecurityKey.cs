using System;
using System.IdentityModel.Tokens;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Microsoft.Cryptography.WCF
{
    /// <summary>
    /// WCF has the ability to encrypt and/or sign messages by default if they do indeed support encryption and/or signing 
    /// but this requires a certificate with a public key that is used to encrypt, an a corresponding private key
    /// to decrypt. 
    /// Unfortunately its CryptoHelper.CreateSignatureFormatter(), CryptoHelper.CreateSignatureDeformatter()
    /// methods return a type RSACryptoServiceProvider that is unable to use the Public key to verify a signature
    /// and the similar methods sign and verify are bugged because of some problem with their call to SignatureDescription
    /// CreateFormatter() and CreateDeformatter(). 
    /// 
    /// This is a normal X509AsymmetricSecurityKey class with some of the bugs removed and the GetSignatureDeformatter()
    /// and GetSignatureFormatter() methods adjusted so that they create the required deformatters and formatters accordingly.
    /// 
    /// </summary>
    public class X509AsymmetricSecurityKey : System.IdentityModel.Tokens.X509AsymmetricSecurityKey
    {
        /// <summary>
        /// The certificate is kept here as well as in the base so both overrides can reach its
        /// public and private key directly.
        /// </summary>
        private X509Certificate2 _cert = null;

        public X509AsymmetricSecurityKey(X509Certificate2 cert)
            : base(cert)
        {
            _cert = cert;
        }

        /// <summary>
        /// Create an AsymmetricSignatureDeformatter which can be used to verify signed messages.
        /// The created Deformatter uses the public key of a certificate to decrypt the signed message
        /// and compare the signature with a newly calculated one based on the received message.
        /// </summary>
        /// <param name="algorithm">Signature Algorithm used</param>
        /// <returns>Returns the correct AsymmetricSignatureDeformatter object</returns>
        /// <remarks>
        /// The Code is mostly copied from X509AsymmetricSecurityKey.GetSignatureDeformatter()
        /// but modified. See the comments in the code for what exactly is changed and why.
        /// </remarks>
        public override AsymmetricSignatureDeformatter GetSignatureDeformatter(string algorithm)
        {
            // WCF has a CryptoHelper class that has a CreateSignatureDeformatter method. It does not work as expected.
            // It just returns the value of a call to CreateAsymmetricSignatureDeformatter() which in turn creates
            // a generic RSACryptoServiceProvider that has no private key. It cannot be used to decrypt a signed message.
            // This method therefore only calls SignatureDescription.CreateDeformatter(key.PublicKey.Key) and 
            // does not check if the certificate actually has a private key as it is supposed to be just for decrypting.

            // First we need the SignatureDescription object from the current signature algorithm. Since there is no direct way
            // to create a SignatureDescription we request the type from CryptoConfig and pass it on to CreateFromName()
            SignatureDescription description = (SignatureDescription)CryptoConfig.CreateFromName(algorithm);
            // CryptoConfig returns null for an algorithm URI or name it has no mapping for;
            // failing here gives a message naming the algorithm instead of a later null reference.
            if (description == null)
            {
                throw new Exception(String.Format("No signature description found for algorithm '{0}'", algorithm));
            }

            // Since we have the SignatureDescription we can now create a Deformatter that will use the Public key of our certificate
            AsymmetricSignatureDeformatter deformatter = description.CreateDeformatter(_cert.PublicKey.Key);
            
            // Checked so callers never receive a null deformatter and fail later while verifying.
            if (deformatter == null)
            {
                throw new Exception(String.Format("Could not create signature deformatter for algorithm '{0}'", algorithm));
            }

            // Only the public key was used, so verification works for a certificate without a
            // private key.
            return deformatter;
        }

        /// <summary>
        /// Create an AsymmetricSignatureFormatter which can be used to generate a signature for a message.
        /// The created Formatter uses the private key of a certificate to generate a signature for the 
        /// provided message.
        /// </summary>
        /// <param name="algorithm">Signature Algorithm used</param>
        /// <returns>Returns the correct AsymmetricSignatureFormatter object</returns>
        /// <remarks>
        /// The Code is mostly copied from X509AsymmetricSecurityKey.GetSignatureFormatter()
        /// but modified.  See the comments in the code for what exactly is changed and why.
        /// </remarks>
        public override AsymmetricSignatureFormatter GetSignatureFormatter(string algorithm)
        {
            // WCF has a CryptoHelper class that has a CreateSignatureformatter method. It does not work as expected.
            // It just returns the value of a call to CreateAsymmetricSignatureformatter() which in turn creates
            // a generic RSACryptoServiceProvider that has no private key. It cannot be used to decrypt a signed message.
            // This method therefore first checks if the certificate actually has private key. If there is no private key
            // an exception is thrown.      
            if (!_cert.HasPrivateKey)
            {
                // Checked before any algorithm lookup, so a certificate without a private key
                // fails with its subject, issuer, serial number and thumbprint regardless of the
                // algorithm asked for.
                throw new Exception(String.Format("Certificate 'Subject: {0}, Issuer; {1}, Serial-Number: {2}, Thumbprint: {3}' has no private key. You can't create a signature formatter without private key.",
                    _cert.Subject, _cert.Issuer, _cert.SerialNumber, _cert.Thumbprint));
            }

            // First we need the SignatureDescription object from the current signature algorithm. Since there is no direct way
            // to create a SignatureDescription we request the type from CryptoConfig and pass it on to CreateFromName()        
            SignatureDescription description = (SignatureDescription)CryptoConfig.CreateFromName(algorithm);
            // Same null check as for the deformatter: an unknown algorithm yields no description
            // from CryptoConfig.
            if (description == null)
            {
                throw new Exception(String.Format("No signature description found for algorithm '{0}'", algorithm));
            }

            // Since we have the SignatureDescription and know that the certificate has a Private key we can now create a Formatter that will sign using our private key.
            AsymmetricSignatureFormatter formatter = description.CreateFormatter(_cert.PrivateKey);
            
            // A null formatter would otherwise surface only when the signature is computed.
            if (formatter == null)
            {
                throw new Exception(String.Format("Could not create signature formatter for algorithm '{0}'", algorithm));
            }
            
            return formatter;
        }
    }
}
