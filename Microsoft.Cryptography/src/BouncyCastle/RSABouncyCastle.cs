/*
 * Implements the RSABase contract with Bouncy Castle. ImportParameters keeps the .NET
 * RSAParameters in one nullable field, and each operation rebuilds Bouncy Castle key objects from
 * it on every call, so ImportParameters must come first. Signing wraps the hash in a DER
 * DigestInfo and pads and exponentiates it with the private key. Verification undoes the signature
 * with the public key and compares the recovered DigestInfo with the expected one; any exception
 * there is logged and reported as false, while signing lets exceptions through.
 */
using System;
using System.Security.Cryptography;
using Microsoft.Cryptography.Diagnostics;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Microsoft.Cryptography.BouncyCastle
{
    /// <summary>
    /// RSABase computed with Bouncy Castle. Unlike RSAManaged it offers the raw public-key
    /// operation EncryptValue and sets KeySize on import, which the framework's PKCS#1
    /// signature deformatter uses.
    /// </summary>
    public sealed class RSABouncyCastle : RSABase
    {
        /// <summary>
        /// Null until ImportParameters; holds D and the other private values only when the imported
        /// parameters had them.
        /// </summary>
        private RSAParameters? _rsaParams;

        public override RSAParameters ExportParameters(bool includePrivateParameters)
        {
            if (!_rsaParams.HasValue)
            {
                throw new Exception(ErrorText.RSAParamsNotSet);
            }
            if (includePrivateParameters)
            {
                return _rsaParams.Value;
            }
            return new RSAParameters { Modulus = _rsaParams.Value.Modulus, Exponent = _rsaParams.Value.Exponent };
        }

        public override void ImportParameters(RSAParameters parameters)
        {
            // D is not required, so a public-only key imports fine; SignHash then refuses it.
            if (parameters.Modulus == null || parameters.Exponent == null)
            {
                throw new Exception(ErrorText.InvalidRSAParams);
            }
            _rsaParams = parameters;
            // Sign 1 reads the modulus as unsigned big-endian, so leading zero bytes don't count:
            // a 128-byte modulus with its top bit set gives 1024.
            KeySizeValue = new Org.BouncyCastle.Math.BigInteger(1, parameters.Modulus).BitLength;
        }

        /// <summary>
        /// The raw public-key operation: rgb to the power of the exponent, modulo the modulus.
        /// </summary>
        public override byte[] EncryptValue(byte[] rgb)
        {
            RsaEngine engine = new RsaEngine();
            // No padding is applied; Bouncy Castle rejects an input too large for the modulus.
            engine.Init(true, PublicKey());
            return engine.ProcessBlock(rgb, 0, rgb.Length);
        }

        public override byte[] SignData(byte[] buffer, object halg)
        {
            string alg;
            // The short name is passed on so that SignHash's DigestInfo names the same algorithm
            // that produced the hash.
            HashAlgorithm hash = ObjectToHashAlg(halg, out alg);
            return SignHash(hash.ComputeHash(buffer), alg);
        }

        public override byte[] SignHash(byte[] rgbHash, string halg)
        {
            if (rgbHash == null)
            {
                throw new ArgumentNullException("rgbHash");
            }
            if (!_rsaParams.HasValue || _rsaParams.Value.D == null)
            {
                throw new Exception(ErrorText.RSAParamsNotSet);
            }
            byte[] digestInfo = DigestInfo(rgbHash, halg);
            // PKCS#1 v1.5 needs 11 bytes besides the DigestInfo (00 01, at least eight FF, then
            // 00): SHA-512 gives 19 + 64 = 83, so the modulus must have at least 94 bytes, which a
            // 512-bit key (64 bytes) lacks.
            if (_rsaParams.Value.Modulus.Length < digestInfo.Length + 11)
            {
                throw new Exception(ErrorText.RSAKeyTooShort);
            }
            Pkcs1Encoding encoding = new Pkcs1Encoding(new RsaEngine());
            // Pkcs1Encoding used for encryption with a private key writes a type-1 block with FF
            // padding, the signature format.
            encoding.Init(true, DotNetUtilities.GetRsaKeyPair(_rsaParams.Value).Private);
            return encoding.ProcessBlock(digestInfo, 0, digestInfo.Length);
        }

        public override bool VerifyData(byte[] buffer, object halg, byte[] signatureData)
        {
            try
            {
                string alg;
                HashAlgorithm hash = ObjectToHashAlg(halg, out alg);
                return VerifyHash(hash.ComputeHash(buffer), alg, signatureData);
            }
            catch (Exception e)
            {
                LogProvider.LogMessage(LogProvider.LogPriorities.Essential, LogProvider.LogSources.All, "The following exception occurred while verifying data: {0}", e);
                return false;
            }
        }

        public override bool VerifyHash(byte[] rgbHash, object halg, byte[] signatureData)
        {
            try
            {
                // Built before the signature is touched, so an unknown algorithm or a wrong hash
                // length ends as false through the catch.
                byte[] expected = DigestInfo(rgbHash, halg);
                Pkcs1Encoding encoding = new Pkcs1Encoding(new RsaEngine());
                encoding.Init(false, PublicKey());
                // The whole DigestInfo is compared, so both the algorithm identifier and the hash
                // have to match.
                return ByteTools.AreEqual(encoding.ProcessBlock(signatureData, 0, signatureData.Length), expected);
            }
            catch (Exception e)
            {
                LogProvider.LogMessage(LogProvider.LogPriorities.Essential, LogProvider.LogSources.All, "The following exception occurred while verifying data: {0}", e);
                return false;
            }
        }

        private RsaKeyParameters PublicKey()
        {
            if (!_rsaParams.HasValue)
            {
                throw new Exception(ErrorText.RSAParamsNotSet);
            }
            return DotNetUtilities.GetRsaPublicKey(_rsaParams.Value);
        }

        /// <summary>
        /// The DER DigestInfo of the hash, which the PKCS#1 v1.5 signature block carries.
        /// </summary>
        private static byte[] DigestInfo(byte[] rgbHash, object halg)
        {
            string alg;
            ObjectToHashAlg(halg, out alg);
            DerObjectIdentifier oid = DigestUtilities.GetObjectIdentifier(alg);
            if (oid == null)
            {
                throw new Exception(ErrorText.HashAlgNotSupported);
            }
            // SHA-1 demands 20 bytes, so a 10-byte hash throws here.
            if (rgbHash.Length != DigestUtilities.GetDigest(oid).GetDigestSize())
            {
                throw new Exception(ErrorText.InvalidHashSize);
            }
            // The parameters are an explicit DER NULL; for SHA-1 the encoding is a 15-byte prefix
            // plus the 20-byte hash, 35 bytes in all.
            return new DigestInfo(new AlgorithmIdentifier(oid, DerNull.Instance), rgbHash).GetDerEncoded();
        }
    }
}
