/*
 * Tests the library's WCF credential classes in process, without a running service. It checks
 * which certificate each token manager pins for a given message direction and key usage, that
 * clones keep their type, and that the serializer and tokens handle the library's token types. It
 * also checks that the asymmetric key signs and verifies, and that the algorithm suite wrapper
 * forwards to the suite it wraps. Both certificates come from the current user's personal store,
 * the client's with its private key, and must be installed before the class loads.
 */
using System;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.ServiceModel.Security.Tokens;
using System.Xml;
using Xunit;
using Wcf = Microsoft.Cryptography.WCF;

namespace Microsoft.Cryptography.Tests
{
    public class WcfLibraryTests
    {
        static X509Certificate2 FromStore(string subject)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // Takes the first match by subject name; an empty result makes the indexer throw, so
            // the tests fail at class load when a certificate is missing.
            return store.Certificates.Find(X509FindType.FindBySubjectName, subject, false)[0];
        }

        /// <summary>
        /// Loaded once when the class is first used and shared by all tests.
        /// </summary>
        static readonly X509Certificate2 Client = FromStore("TestUser01");
        static readonly X509Certificate2 Service = FromStore("WcfService01");

        static SecurityTokenRequirement X509Requirement(MessageDirection direction, SecurityKeyUsage usage)
        {
            SecurityTokenRequirement requirement = new SecurityTokenRequirement { TokenType = SecurityTokenTypes.X509Certificate, KeyUsage = usage };
            // The direction goes into the properties bag under WCF's message direction key;
            // together with key usage it selects the certificate in the tests below.
            requirement.Properties[ServiceModelSecurityTokenRequirement.MessageDirectionProperty] = direction;
            return requirement;
        }

        static X509Certificate2 Pinned(SecurityTokenProvider provider)
        {
            // Fails unless the manager returned the library's provider, whose Certificate is the
            // pinned one.
            Assert.IsType<Wcf.X509SecurityTokenProvider>(provider);
            return ((Wcf.X509SecurityTokenProvider)provider).Certificate;
        }

        [Fact]
        public void ClientTokenManagerPinsCertificatesByDirectionAndKeyUsage()
        {
            Wcf.ClientCredentials credentials = new Wcf.ClientCredentials();
            credentials.ClientCertificate.Certificate = Client;
            credentials.ServiceCertificate.DefaultCertificate = Service;
            SecurityTokenManager manager = credentials.CreateSecurityTokenManager();

            // Outgoing signatures use the client's own certificate and outgoing encryption the
            // service's; incoming encryption is undone with the client's, and incoming signatures
            // are checked against the service's.
            Assert.Equal(Client, Pinned(manager.CreateSecurityTokenProvider(X509Requirement(MessageDirection.Output, SecurityKeyUsage.Signature))));
            Assert.Equal(Service, Pinned(manager.CreateSecurityTokenProvider(X509Requirement(MessageDirection.Output, SecurityKeyUsage.Exchange))));
            Assert.Equal(Client, Pinned(manager.CreateSecurityTokenProvider(X509Requirement(MessageDirection.Input, SecurityKeyUsage.Exchange))));
            Assert.Equal(Service, Pinned(manager.CreateSecurityTokenProvider(X509Requirement(MessageDirection.Input, SecurityKeyUsage.Signature))));

            credentials.UserName.UserName = "user";
            SecurityTokenRequirement userName = new SecurityTokenRequirement { TokenType = SecurityTokenTypes.UserName };
            // A requirement that isn't X.509 goes to the framework's user name provider.
            Assert.IsType<UserNameSecurityTokenProvider>(manager.CreateSecurityTokenProvider(userName));
        }

        [Fact]
        public void ServiceTokenManagerPinsServiceCertificate()
        {
            Wcf.ServiceCredentials credentials = new Wcf.ServiceCredentials();
            credentials.ServiceCertificate.Certificate = Service;
            SecurityTokenManager manager = credentials.CreateSecurityTokenManager();

            Assert.Equal(Service, Pinned(manager.CreateSecurityTokenProvider(X509Requirement(MessageDirection.Output, SecurityKeyUsage.Signature))));
            Assert.Equal(Service, Pinned(manager.CreateSecurityTokenProvider(X509Requirement(MessageDirection.Input, SecurityKeyUsage.Exchange))));
            // Nothing is pinned for incoming signatures: the framework's own X.509 provider is
            // returned.
            Assert.IsType<System.IdentityModel.Selectors.X509SecurityTokenProvider>(manager.CreateSecurityTokenProvider(X509Requirement(MessageDirection.Input, SecurityKeyUsage.Signature)));
        }

        [Fact]
        public void CredentialsCloneToOwnType()
        {
            Wcf.ClientCredentials client = new Wcf.ClientCredentials();
            client.ClientCertificate.Certificate = Client;
            // Clone is called through the framework type, yet it must still return the library's
            // class with the certificate and a library token manager.
            ClientCredentials clientClone = client.Clone();
            Assert.IsType<Wcf.ClientCredentials>(clientClone);
            Assert.Equal(Client, clientClone.ClientCertificate.Certificate);
            Assert.IsType<Wcf.ClientCredentialsSecurityTokenManager>(clientClone.CreateSecurityTokenManager());

            Wcf.ServiceCredentials service = new Wcf.ServiceCredentials();
            service.ServiceCertificate.Certificate = Service;
            ServiceCredentials serviceClone = service.Clone();
            Assert.IsType<Wcf.ServiceCredentials>(serviceClone);
            Assert.Equal(Service, serviceClone.ServiceCertificate.Certificate);
            Assert.IsType<Wcf.ServiceCredentialsSecurityTokenManager>(serviceClone.CreateSecurityTokenManager());
        }

        [Fact]
        public void SerializerReadsLibraryTokenWithSameId()
        {
            SecurityTokenVersion version = MessageSecurityVersion.Default.SecurityTokenVersion;
            // Both managers' serializers are checked, using the token format of the default
            // message security version.
            foreach (SecurityTokenManager manager in new SecurityTokenManager[] { new Wcf.ClientCredentials().CreateSecurityTokenManager(), new Wcf.ServiceCredentials().CreateSecurityTokenManager() })
            {
                SecurityTokenSerializer serializer = manager.CreateSecurityTokenSerializer(version);
                Assert.IsType<Wcf.WSSecurityTokenSerializer>(serializer);

                StringWriter xml = new StringWriter();
                using (XmlWriter writer = XmlWriter.Create(xml))
                {
                    // A framework token is written, so reading must turn that XML into the
                    // library's token type while keeping the Id and the certificate.
                    serializer.WriteToken(writer, new System.IdentityModel.Tokens.X509SecurityToken(Client, "token-1"));
                }
                using (XmlReader reader = XmlReader.Create(new StringReader(xml.ToString())))
                {
                    SecurityToken token = serializer.ReadToken(reader, null);
                    Assert.IsType<Wcf.X509SecurityToken>(token);
                    Assert.Equal("token-1", token.Id);
                    Assert.Equal(Client, ((Wcf.X509SecurityToken)token).Certificate);
                }
            }
        }

        [Fact]
        public void TokenMatchesLocalIdOfBothTokenTypes()
        {
            Wcf.X509SecurityToken token = new Wcf.X509SecurityToken(Client, "token-1");
            // A local id clause matches by id whichever of the two token types it names; a
            // different id doesn't match.
            Assert.True(token.MatchesKeyIdentifierClause(new LocalIdKeyIdentifierClause("token-1", typeof(System.IdentityModel.Tokens.X509SecurityToken))));
            Assert.True(token.MatchesKeyIdentifierClause(new LocalIdKeyIdentifierClause("token-1", typeof(Wcf.X509SecurityToken))));
            Assert.False(token.MatchesKeyIdentifierClause(new LocalIdKeyIdentifierClause("token-2", typeof(System.IdentityModel.Tokens.X509SecurityToken))));
            // The token exposes exactly one key, the library's asymmetric key.
            Assert.IsType<Wcf.X509AsymmetricSecurityKey>(Assert.Single(token.SecurityKeys));
        }

        [Fact]
        public void KeySignsAndVerifiesWithCertificate()
        {
            const string Algorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
            Wcf.X509AsymmetricSecurityKey key = new Wcf.X509AsymmetricSecurityKey(Client);
            byte[] hash = SHA256.Create().ComputeHash(new byte[] { 1, 2, 3 });
            // Signs a SHA-256 hash with the client's private key; the same key's deformatter must
            // accept it, and must reject it after one bit of the hash changes.
            byte[] signature = key.GetSignatureFormatter(Algorithm).CreateSignature(hash);
            Assert.True(key.GetSignatureDeformatter(Algorithm).VerifySignature(hash, signature));
            hash[0] ^= 1;
            Assert.False(key.GetSignatureDeformatter(Algorithm).VerifySignature(hash, signature));

            // Built from the raw certificate bytes only, so there is no private key; asking for a
            // formatter throws with the thumbprint in the message.
            Wcf.X509AsymmetricSecurityKey publicOnly = new Wcf.X509AsymmetricSecurityKey(new X509Certificate2(Client.RawData));
            Assert.Contains(Client.Thumbprint, Assert.Throws<Exception>(() => publicOnly.GetSignatureFormatter(Algorithm)).Message);
            // An unknown algorithm URI throws for signing and verifying alike, naming the URI.
            Assert.Contains("urn:none", Assert.Throws<Exception>(() => key.GetSignatureFormatter("urn:none")).Message);
            Assert.Contains("urn:none", Assert.Throws<Exception>(() => key.GetSignatureDeformatter("urn:none")).Message);
        }

        [Fact]
        public void SuiteWrapperDelegates()
        {
            SecurityAlgorithmSuite inner = SecurityAlgorithmSuite.Basic128Sha256;
            Wcf.SecurityAlgorithmSuiteWrapper wrapper = new Wcf.SecurityAlgorithmSuiteWrapper(inner);
            Assert.Equal(inner.DefaultAsymmetricSignatureAlgorithm, wrapper.DefaultAsymmetricSignatureAlgorithm);
            Assert.Equal(inner.DefaultEncryptionAlgorithm, wrapper.DefaultEncryptionAlgorithm);
            Assert.Equal(inner.DefaultSymmetricKeyLength, wrapper.DefaultSymmetricKeyLength);
            // Basic128Sha256 uses 128-bit symmetric keys, so the wrapper must accept 128 and
            // reject 256.
            Assert.True(wrapper.IsSymmetricKeyLengthSupported(128));
            Assert.False(wrapper.IsSymmetricKeyLengthSupported(256));
            Assert.Equal(inner.IsAsymmetricKeyLengthSupported(2048), wrapper.IsAsymmetricKeyLengthSupported(2048));
        }
    }
}
