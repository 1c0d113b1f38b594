using System;
using System.Security.Cryptography;

namespace Microsoft.Cryptography
{
    /// <summary>
    /// Base of the library's RSA classes: PKCS#1 v1.5 signatures with the hash algorithm given as a
    /// name, a HashAlgorithm or its Type, as RSACryptoServiceProvider takes it.
    /// </summary>
    public abstract class RSABase : RSA
    {
        // DigestInfo prefixes (PKCS#1 v1.5); the last byte is the length of the hash that follows.
        protected static readonly byte[] md5Header = { 0x30, 0x20, 0x30, 0x0c, 0x06, 0x08, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x02, 0x05, 0x05, 0x00, 0x04, 0x10 };
        protected static readonly byte[] sha1Header = { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14 };
        protected static readonly byte[] sha256Header = { 0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };
        protected static readonly byte[] sha384Header = { 0x30, 0x41, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02, 0x05, 0x00, 0x04, 0x30 };
        protected static readonly byte[] sha512Header = { 0x30, 0x51, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03, 0x05, 0x00, 0x04, 0x40 };
        protected static readonly byte[] ripeMd160Header = { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x24, 0x03, 0x02, 0x01, 0x05, 0x00, 0x04, 0x14 };

        public abstract byte[] SignData(byte[] buffer, object halg);

        public abstract byte[] SignHash(byte[] rgbHash, string halg);

        public abstract bool VerifyData(byte[] buffer, object halg, byte[] signatureData);

        public abstract bool VerifyHash(byte[] rgbHash, object halg, byte[] signatureData);

        /// <summary>
        /// Gives the hash algorithm for a name, a HashAlgorithm or a HashAlgorithm type, and its
        /// short name (MD5, SHA1, SHA256, SHA384, SHA512, RIPEMD160; else the type's full name).
        /// </summary>
        protected static HashAlgorithm ObjectToHashAlg(object halg, out string alg)
        {
            HashAlgorithm hash = null;
            if (halg is string)
            {
                hash = HashAlgorithm.Create((string)halg);
            }
            else if (halg is HashAlgorithm)
            {
                hash = (HashAlgorithm)halg;
            }
            else if (halg is Type)
            {
                hash = Activator.CreateInstance((Type)halg) as HashAlgorithm;
            }
            if (hash == null)
            {
                throw new Exception(ErrorText.HashAlgNotSupported);
            }

            if (hash is MD5) alg = "MD5";
            else if (hash is SHA1) alg = "SHA1";
            else if (hash is SHA256) alg = "SHA256";
            else if (hash is SHA384) alg = "SHA384";
            else if (hash is SHA512) alg = "SHA512";
            else if (hash is RIPEMD160) alg = "RIPEMD160";
            else alg = hash.GetType().FullName;
            return hash;
        }

        /// <summary>
        /// The PKCS#1 v1.5 signature block of modlen bytes: 00 01 FF..FF 00, header, hash.
        /// </summary>
        protected static byte[] RsaPkcs1Padding(int modlen, byte[] hdr, byte[] hash)
        {
            byte[] block = new byte[modlen];
            int start = modlen - hdr.Length - hash.Length;
            block[1] = 0x01;
            for (int i = 2; i < start - 1; i++)
            {
                block[i] = 0xff;
            }
            Array.Copy(hdr, 0, block, start, hdr.Length);
            Array.Copy(hash, 0, block, start + hdr.Length, hash.Length);
            return block;
        }
    }
}
