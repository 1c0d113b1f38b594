/*
 * Runs the same checks against both RSABase implementations, picked by the string "Managed" or
 * "BouncyCastle", with RSACryptoServiceProvider holding the same key as the reference. Signatures
 * must verify in both directions for six hash algorithms, and each error path must end in the
 * expected exception message or in false.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Cryptography;
using Microsoft.Cryptography.BouncyCastle;
using Xunit;

namespace Microsoft.Cryptography.Tests
{
    public class RsaTests
    {
        /// <summary>
        /// One 1024-bit key with its private part, made once and shared by all tests; its modulus
        /// is 128 bytes.
        /// </summary>
        static readonly RSAParameters Key = new RSACryptoServiceProvider(1024).ExportParameters(true);
        static readonly byte[] Data = Encoding.UTF8.GetBytes("Hello World");

        static RSABase Create(string implementation, RSAParameters key)
        {
            RSABase rsa = implementation == "Managed" ? (RSABase)new RSAManaged() : new RSABouncyCastle();
            rsa.ImportParameters(key);
            return rsa;
        }

        [Theory]
        [InlineData("Managed", "MD5", typeof(MD5CryptoServiceProvider))]
        [InlineData("Managed", "SHA1", typeof(SHA1Managed))]
        [InlineData("Managed", "SHA256", typeof(SHA256Managed))]
        [InlineData("Managed", "SHA384", typeof(SHA384Managed))]
        [InlineData("Managed", "SHA512", typeof(SHA512Managed))]
        [InlineData("Managed", "RIPEMD160", typeof(RIPEMD160Managed))]
        [InlineData("BouncyCastle", "MD5", typeof(MD5CryptoServiceProvider))]
        [InlineData("BouncyCastle", "SHA1", typeof(SHA1Managed))]
        [InlineData("BouncyCastle", "SHA256", typeof(SHA256Managed))]
        [InlineData("BouncyCastle", "SHA384", typeof(SHA384Managed))]
        [InlineData("BouncyCastle", "SHA512", typeof(SHA512Managed))]
        [InlineData("BouncyCastle", "RIPEMD160", typeof(RIPEMD160Managed))]
        public void SignaturesInteroperateWithCryptoServiceProvider(string implementation, string name, Type type)
        {
            RSABase rsa = Create(implementation, Key);
            RSACryptoServiceProvider csp = new RSACryptoServiceProvider();
            csp.ImportParameters(Key);

            // The three forms ObjectToHashAlg accepts: a name, an instance and a HashAlgorithm
            // type.
            foreach (object halg in new object[] { name, HashAlgorithm.Create(name), type })
            {
                // A signature from our class must pass the provider's check and the reverse, so
                // the padding and DigestInfo bytes have to agree exactly.
                Assert.True(csp.VerifyData(Data, halg, rsa.SignData(Data, halg)), "ours -> CSP: " + halg);
                Assert.True(rsa.VerifyData(Data, halg, csp.SignData(Data, halg)), "CSP -> ours: " + halg);
            }
        }

        [Theory]
        [InlineData("Managed")]
        [InlineData("BouncyCastle")]
        public void ErrorPaths(string implementation)
        {
            byte[] sha1 = SHA1.Create().ComputeHash(Data);
            RSABase rsa = Create(implementation, Key);
            byte[] signature = rsa.SignData(Data, "SHA1");

            RSABase noKey = implementation == "Managed" ? (RSABase)new RSAManaged() : new RSABouncyCastle();
            Assert.Contains("not set", Assert.Throws<Exception>(() => noKey.SignHash(sha1, "SHA1")).Message);
            // Verification without a key must return false rather than throw.
            Assert.False(noKey.VerifyHash(sha1, "SHA1", signature));

            // A 10-byte hash under SHA1, which needs 20.
            Assert.Contains("size", Assert.Throws<Exception>(() => rsa.SignHash(new byte[10], "SHA1")).Message);
            Assert.Contains("not supported", Assert.Throws<Exception>(() => rsa.SignHash(sha1, "NoSuchHash")).Message);
            Assert.Contains("not supported", Assert.Throws<Exception>(() => rsa.SignData(Data, "NoSuchHash")).Message);

            // A 512-bit key has a 64-byte modulus: SHA-512's 83-byte DigestInfo plus 11 bytes of
            // padding needs 94, so signing fails, while SHA-1's 35 + 11 = 46 fits.
            RSABase shortKey = Create(implementation, new RSACryptoServiceProvider(512).ExportParameters(true));
            byte[] sha512 = SHA512.Create().ComputeHash(Data);
            Assert.Contains("too short", Assert.Throws<Exception>(() => shortKey.SignHash(sha512, "SHA512")).Message);
            Assert.True(shortKey.VerifyData(Data, "SHA1", shortKey.SignData(Data, "SHA1")));

            Assert.True(rsa.VerifyData(Data, "SHA1", signature));
            Assert.False(rsa.VerifyData(Encoding.UTF8.GetBytes("Hello World!"), "SHA1", signature));
            // A hash of the wrong length makes verification false, not an exception.
            Assert.False(rsa.VerifyHash(new byte[10], "SHA1", signature));
            // Flipping one bit in the middle of the signature must make it fail.
            signature[signature.Length / 2] ^= 1;
            Assert.False(rsa.VerifyData(Data, "SHA1", signature));
        }

        [Fact]
        public void CalculatorDecryptsWhatThePublicKeyEncrypted()
        {
            // Round trip: text encrypted with the public key comes back unchanged when decrypted
            // with the private key.
            RsaCalculator rc = new RsaCalculator(Key);
            string cipher = rc.DoCrypt(RsaCalculator.KeyType.RsaPublic, RsaCalculator.RsaDir.Encrypt, "Hello World");
            Assert.Equal("Hello World", rc.DoCrypt(RsaCalculator.KeyType.RsaPrivate, RsaCalculator.RsaDir.Decrypt, cipher));
        }
    }
}
