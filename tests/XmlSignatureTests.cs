/*
 * Tests an XML signature sample three ways: running the built sample under mono and counting its
 * successful checks, signing an element with a PFX certificate and verifying it through a
 * CryptoConfig-created RSABase, and checking that a RIPEMD-160 deformatter accepts only signatures
 * made for that digest. The tests share no state; the second reads its certificate from the
 * sample's output folder.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;

namespace Microsoft.Cryptography.Tests
{
    public class XmlSignatureTests
    {
        const string Sample = "Microsoft.Cryptography.Samples.XmlSignature";

        [Fact]
        public void SampleSignsAndVerifiesWithAllSignatureMethods()
        {
            using (var sample = Programs.Start(Sample, "mono", "Microsoft.Cryptography.Samples.XmlSignature.exe"))
            {
                string output = sample.StandardOutput.ReadToEnd();
                sample.WaitForExit();
                // Splitting on the marker gives one more piece than there are matches, so
                // subtracting one counts them; "a Check: True b" splits into 2 pieces, count 1.
                Assert.Equal(7, output.Split(new[] { "Check: True" }, System.StringSplitOptions.None).Length - 1);
                Assert.Contains("!!! COMPLETED SUCCESSFULLY !!!", output);
            }
        }

        [Fact]
        public void AlteredDocumentFailsWithConfiguredRSABase()
        {
            var cert = new X509Certificate2(Path.Combine(Programs.OutputFolder(Sample), "TestUser01.pfx"), "PFX_PASSWORD_PLACEHOLDER");
            var doc = new XmlDocument();
            doc.LoadXml("<root><Test Id=\"NodeToSign\">Hello World</Test></root>");
            var signedXml = new SignedXml(doc) { SigningKey = cert.PrivateKey };
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha512";
            var reference = new Reference("#NodeToSign");
            reference.AddTransform(new XmlDsigC14NTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            doc.DocumentElement.AppendChild(signedXml.GetXml());

            var rsa = (RSABase)CryptoConfig.CreateFromName("RSABase");
            // Only public parameters are exported, so this RSABase instance can verify but not
            // sign.
            rsa.ImportParameters(((RSA)cert.PublicKey.Key).ExportParameters(false));
            var check = new SignedXml(doc);
            check.LoadXml((XmlElement)doc.GetElementsByTagName("Signature")[0]);
            Assert.True(check.CheckSignature(rsa));

            // Editing the signed element after LoadXml changes its digest, so the same check
            // object should now fail.
            doc.DocumentElement.FirstChild.InnerText = "Hello World!";
            Assert.False(check.CheckSignature(rsa));
        }

        [Fact]
        public void DeformatterRejectsSignatureForAnotherDigest()
        {
            var csp = new RSACryptoServiceProvider(1024);
            var rsa = (RSABase)CryptoConfig.CreateFromName("RSABase");
            rsa.ImportParameters(csp.ExportParameters(false));
            var description = (SignatureDescription)CryptoConfig.CreateFromName("http://www.w3.org/2000/09/xmldsig#rsa-ripemd160");
            // 20 bytes is the RIPEMD-160 digest length.
            byte[] hash = new byte[20];
            new RNGCryptoServiceProvider().GetBytes(hash);

            var deformatter = description.CreateDeformatter(rsa);
            Assert.True(deformatter.VerifySignature(hash, description.CreateFormatter(csp).CreateSignature(hash)));
            // This signature is made over the same bytes but carries SHA1's identifier, so the
            // test expects a RIPEMD-160 deformatter to reject it.
            Assert.False(deformatter.VerifySignature(hash, csp.SignHash(hash, CryptoConfig.MapNameToOID("SHA1"))));
        }
    }
}
