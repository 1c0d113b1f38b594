/*
 * Each subclass fixes one digest name in a parameterless constructor, so a description can be
 * created from its type alone. Formatters always come from the framework, while the deformatter
 * depends on the key: RSABase keys get the nested deformatter, any other key the framework's
 * RSAPKCS1SignatureDeformatter. The nested deformatter keeps the key and digest name it was built
 * with until SetKey or SetHashAlgorithm replaces them.
 */
using System.Security.Cryptography;

namespace Microsoft.Cryptography
{
    /// <summary>
    /// RSA PKCS#1 v1.5 signature description for one digest. Signing uses the framework's
    /// formatter; an RSABase key verifies through RSABase.VerifyHash with the digest name.
    /// </summary>
    public class RSAPKCS1SignatureDescription : SignatureDescription
    {
        public RSAPKCS1SignatureDescription(string digestName)
        {
            // These names describe the pair to callers; CreateFormatter and CreateDeformatter
            // below build their objects directly rather than from these strings.
            KeyAlgorithm = typeof(RSA).FullName;
            DigestAlgorithm = digestName;
            FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).FullName;
            DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).FullName;
        }

        public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
        {
            RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(key);
            formatter.SetHashAlgorithm(DigestAlgorithm);
            return formatter;
        }

        public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
        {
            // RSABase keys do the PKCS#1 check in their own VerifyHash, which returns false
            // instead of throwing on bad input.
            if (key is RSABase)
            {
                return new RSABaseSignatureDeformatter((RSABase)key, DigestAlgorithm);
            }
            RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(key);
            deformatter.SetHashAlgorithm(DigestAlgorithm);
            return deformatter;
        }

        private class RSABaseSignatureDeformatter : AsymmetricSignatureDeformatter
        {
            private RSABase _key;
            private string _digestName;

            public RSABaseSignatureDeformatter(RSABase key, string digestName)
            {
                _key = key;
                _digestName = digestName;
            }

            public override void SetKey(AsymmetricAlgorithm key)
            {
                // The cast throws InvalidCastException for a key that is not an RSABase.
                _key = (RSABase)key;
            }

            public override void SetHashAlgorithm(string strName)
            {
                _digestName = strName;
            }

            public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
            {
                // The digest goes as a name, from which VerifyHash derives the algorithm
                // identifier and hash size it checks.
                return _key.VerifyHash(rgbHash, _digestName, rgbSignature);
            }
        }
    }

    public class RSAPKCS1SHA256SignatureDescription : RSAPKCS1SignatureDescription
    {
        public RSAPKCS1SHA256SignatureDescription() : base("SHA256") { }
    }

    public class RSAPKCS1SHA384SignatureDescription : RSAPKCS1SignatureDescription
    {
        public RSAPKCS1SHA384SignatureDescription() : base("SHA384") { }
    }

    public class RSAPKCS1SHA512SignatureDescription : RSAPKCS1SignatureDescription
    {
        public RSAPKCS1SHA512SignatureDescription() : base("SHA512") { }
    }

    public class RSAPKCS1MD5SignatureDescription : RSAPKCS1SignatureDescription
    {
        public RSAPKCS1MD5SignatureDescription() : base("MD5") { }
    }

    public class RSAPKCS1RIPEMD160SignatureDescription : RSAPKCS1SignatureDescription
    {
        public RSAPKCS1RIPEMD160SignatureDescription() : base("RIPEMD160") { }
    }
}
