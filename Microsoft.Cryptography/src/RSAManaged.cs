/*
 * Signs and verifies with an RSA key held as an imported RSAParameters value, doing the modular
 * arithmetic through RsaCalculator on hexadecimal strings instead of through the platform
 * provider. SignHash and VerifyHash both build a PKCS#1 padded block from a per-algorithm header
 * chosen by HashAlgToHeader plus the hash; signing runs the private-key operation on it, and
 * verifying runs the public-key operation on the signature and compares the result with a freshly
 * built block. An RSACryptoServiceProvider is created lazily from the same parameters only to
 * answer the algorithm-name properties, and ImportParameters discards it so it is rebuilt from the
 * current key. EncryptValue and DecryptValue are not supported.
 */
namespace Microsoft.Cryptography
{
    using System;
    using System.Diagnostics;
    using System.Security.Cryptography;
    using Microsoft.Cryptography.Diagnostics;

    public sealed class RSAManaged
        :
        RSABase
    {
        /// <summary>
        /// Leaves the key unset; ImportParameters must run before signing, verifying, exporting or
        /// reading the algorithm names.
        /// </summary>
        public RSAManaged()
        {
        }

        public RSAManaged(RSAParameters rsaParameters)
        {
            // Validates and stores the key at construction, so a missing modulus or exponent
            // throws here.
            ImportParameters(rsaParameters);
        }

        #region RSAParameters // 

        /// <summary>
        /// Null until ImportParameters succeeds; every key operation checks HasValue first.
        /// </summary>
        private RSAParameters? _rsaParams;
        public RSAParameters? RSAParameters
        {
            get 
            {
                return _rsaParams;
                
            }
        }

        /// <summary>
        /// Cached provider built from _rsaParams; ImportParameters resets it to null so the next
        /// access rebuilds it.
        /// </summary>
        private RSACryptoServiceProvider _rsaCSP = null;
        private RSACryptoServiceProvider CryptoServiceProvider
        {
            get 
            {
                // Double-checked locking: the outer test skips the lock once the provider exists,
                // and the inner test stops two threads that both saw null from each building one.
                if(_rsaCSP == null)
                {
                    lock(this)
                    {
                        if(_rsaCSP == null)
                        {
                            // Throws when no key was imported, so the algorithm-name properties
                            // require an imported key.
                            if(!_rsaParams.HasValue)
                            {
                                throw new ArgumentNullException("RSAParameters");
                            }
                            _rsaCSP = new RSACryptoServiceProvider();
                            _rsaCSP.ImportParameters(_rsaParams.Value);
                        }
                    }
                }
                return _rsaCSP;
            }
        }

		#endregion
		#region Encrypt/Decrypt Stuff // 

        public override byte[] DecryptValue(byte[] rgb)
        {
            // Raw RSA on a bare value is not offered; only the signing and verifying members
            // perform key operations.
            throw new NotSupportedException();
        }

        public override byte[] EncryptValue(byte[] rgb)
        {
            throw new NotSupportedException();
        }

		#endregion

        public override RSAParameters ExportParameters(bool includePrivateParameters)
        {
            // Both a missing key and a key without a modulus throw.
            if(!_rsaParams.HasValue)
            {
                throw new ArgumentNullException("_rsaParameters");
            }

            if (_rsaParams.Value.Modulus == null)
            {
                throw new Exception(ErrorText.RSAParamsNotSet);
            }

            if (includePrivateParameters)
            {
                return _rsaParams.Value;
            }
            else
            {
                // The public export copies only modulus and exponent; all private and CRT fields
                // are set to null.
                return new RSAParameters
                {
                    Modulus = _rsaParams.Value.Modulus,
                    Exponent = _rsaParams.Value.Exponent,
                    D = null,
                    DP = null,
                    DQ = null,
                    InverseQ = null,
                    P = null,
                    Q = null
                };
            }
        }
    
        public override void ImportParameters(RSAParameters parameters)
        {
            // Only modulus and exponent are checked; private fields are not validated here.
            if (parameters.Modulus == null || parameters.Exponent == null)
            {
                throw new Exception(ErrorText.InvalidRSAParams);
            }

            _rsaParams = parameters;
            // Any provider built from the previous key is disposed and dropped, so the lazy
            // property rebuilds it from the new parameters.
            if (_rsaCSP != null)
                _rsaCSP.Dispose();
            _rsaCSP = null;
        }

		#region IDisposable // 

        protected override void Dispose(bool disposing)
        {
            // The cached provider is the only disposable member, and it exists only after an
            // algorithm-name property was read.
            if (disposing && _rsaCSP != null)
                _rsaCSP.Dispose();
        }

		#endregion
		#region Public Methods // 

        public override string KeyExchangeAlgorithm
        {
            get
            {
                // Reading this forces the lazy provider to be created, so it throws if no key has
                // been imported; SignatureAlgorithm behaves the same.
                return CryptoServiceProvider.KeyExchangeAlgorithm;
            }
        }

        public override string SignatureAlgorithm
        {
            get
            {
                return CryptoServiceProvider.SignatureAlgorithm;
            }
        }

        public override byte[] SignData( Byte[] buffer, Object halg )
        {
            string alg = null;
            // ObjectToHashAlg resolves halg into a hash object and its name; SignHash uses the
            // name to choose the header.
            HashAlgorithm hh = ObjectToHashAlg( halg, out alg );
            byte[] hash = hh.ComputeHash( buffer ); 
            return SignHash( hash, alg );
        }

        public override byte[] SignHash(byte [] rgbHash,  String halg )
        {
            if( rgbHash == null )
            {
                throw new ArgumentNullException( "rgbHash" );
            }

            if( halg == null )
            {
                throw new ArgumentNullException( "halg" );
            }

            if(!_rsaParams.HasValue)
            {
                throw new Exception(ErrorText.RSAParamsNotSet);
            }

            // Header for the named hash; an unknown name throws.
            byte[] hdr = HashAlgToHeader( halg );

            // The header's last byte is read as the expected digest length, so a hash of the wrong
            // size for halg is rejected. Example: a 20-byte hash passes only with a header ending
            // in 20.
            if(rgbHash.Length != hdr[hdr.Length-1])
            {
                throw new Exception ( ErrorText.InvalidHashSize );
            }

            if (_rsaParams.Value.Modulus == null)
            {
                throw new Exception(ErrorText.RSAParamsNotSet);
            }

            var modlen = _rsaParams.Value.Modulus.Length;
            // The 11 covers PKCS#1 v1.5 framing: two leading bytes, a zero separator and at least
            // eight padding bytes. Example: with a 128-byte modulus, header and hash together may
            // take at most 117 bytes.
            if (modlen < hdr.Length + rgbHash.Length + 11)
            {
                throw new Exception(ErrorText.RSAKeyTooShort);
            }

            string s;
            HashAlgorithm hh = ObjectToHashAlg( halg, out s );

            // The block is built for modlen and then converted to upper-case hex, the input form
            // DoCrypt takes here.
            byte[] paddedhash = RsaPkcs1Padding(modlen, hdr, rgbHash );

            RsaCalculator rc = new RsaCalculator( _rsaParams.Value );
            String out16 = ByteTools.ToBinHex( paddedhash, "X" );

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Private-key operation on the padded block; the result is read as bytes from
            // BytesOutput.
            rc.DoCrypt( RsaCalculator.KeyType.RsaPrivate, RsaCalculator.RsaDir.Encrypt, out16 );   // RsaPrivate = S^D Mod N
            byte[] retbar = rc.BytesOutput;
            sw.Stop();
            LogProvider.LogMessage(LogProvider.LogPriorities.Detailed, LogProvider.LogSources.All, "SignHash.DoCrypt: {0} ms", sw.ElapsedMilliseconds);
            // special case... the most-significant byte may be zeros!
            if( retbar.Length < modlen )
            {
                // The signature must be exactly modlen bytes, so a shorter result is right-aligned
                // with zeros in front. Example: modlen 256 and a 255-byte result is copied to
                // offset 1, leaving byte 0 zero.
                byte[] newretbar = new byte[modlen];
                Array.Copy( retbar, 0, newretbar, (modlen-retbar.Length), retbar.Length );
                // The short copy is wiped before being replaced, as the padded hash is after
                // signing, so intermediate values are not left in those arrays.
                Array.Clear( retbar, 0, retbar.Length );
                retbar = newretbar;
            }
            Array.Clear( paddedhash, 0, paddedhash.Length );
            return retbar;
        }

        private byte[] HashAlgToHeader( String alg )
        {
            // For each hash both the short name and the full type names of the platform
            // implementations are accepted.
            if( alg == "MD5" ||alg == "System.Security.Cryptography.MD5CryptoServiceProvider")
            { 
                return md5Header;
            }
            else if( alg == "SHA1" ||alg == "System.Security.Cryptography.SHA1CryptoServiceProvider" 
                    || alg == "System.Security.Cryptography.SHA1Managed"
                    || alg == null )
            { 
                // A null name also lands in this SHA-1 branch.
                return sha1Header;
            }
            else if( alg == "SHA256" ||alg == "System.Security.Cryptography.SHA256Managed" ||alg == "System.Security.Cryptography.SHA256CryptoServiceProvider" )
            { 
                return sha256Header;
            }
            else if( alg == "SHA384" ||alg == "System.Security.Cryptography.SHA384Managed" ||alg == "System.Security.Cryptography.SHA384CryptoServiceProvider" )
            { 
                return sha384Header;
            }
            else if( alg == "SHA512" ||alg == "System.Security.Cryptography.SHA512Managed" ||alg == "System.Security.Cryptography.SHA512CryptoServiceProvider" )
            { 
                return sha512Header;
            }
            else if( alg == "RIPEMD160" ||alg == "System.Security.Cryptography.RIPEMD160Managed" )
            { 
                return ripeMd160Header;
            }
            else
            {
                // Any other name throws, and callers pass that exception up.
                throw new Exception( ErrorText.HashAlgNotSupported );
            }

        }

        public override bool VerifyData(Byte[] buffer, Object halg, Byte[] signatureData)
        {
            // Any failure, including an unsupported hash, is logged and reported as false instead
            // of thrown.
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                string s;
                HashAlgorithm hh = ObjectToHashAlg( halg, out s );
                Stopwatch getHashSw = new Stopwatch();
                getHashSw.Start();
                // Hashes the data, then hands the original halg to VerifyHash, which resolves it
                // again; the three stopwatches time the whole call, the hashing and the
                // verification separately.
                byte[] hash = hh.ComputeHash( buffer );
                getHashSw.Stop();

                Stopwatch vhashSw = new Stopwatch();
                vhashSw.Start();
                bool result = VerifyHash( hash, halg, signatureData );
                vhashSw.Stop();

                sw.Stop();
                LogProvider.LogMessage(LogProvider.LogPriorities.Detailed, LogProvider.LogSources.All, "VerifyData: {0} ms", sw.ElapsedMilliseconds);
                LogProvider.LogMessage(LogProvider.LogPriorities.Detailed, LogProvider.LogSources.All, "GetHash: {0} ms", getHashSw.ElapsedMilliseconds);
                LogProvider.LogMessage(LogProvider.LogPriorities.Detailed, LogProvider.LogSources.All, "VerifyHash: {0} ms", vhashSw.ElapsedMilliseconds);
                return result;
            }
            catch (Exception e)
            {
                LogProvider.LogMessage(LogProvider.LogPriorities.Essential, LogProvider.LogSources.All, "The following exception occurred while verifying data: {0}", e);
                return false;
            }
        }

        public override bool VerifyHash(byte [] rgbHash,  object halg, byte[] signatureData )
        {
            try
            {
                // These argument checks throw inside the try, so a null argument is logged and
                // returned as false, not raised to the caller.
                if( rgbHash == null )
                {
                    throw new ArgumentNullException( "rgbHash" );
                }
                if( halg == null )
                {
                    throw new ArgumentNullException( "halg" );
                }
                if( signatureData == null )
                {
                    throw new ArgumentNullException( "signatureData" );
                }

                if(!_rsaParams.HasValue)
                {
                    throw new Exception(ErrorText.RSAParamsNotSet);
                }

                if (_rsaParams.Value.Modulus == null)
                {
                    throw new Exception(ErrorText.RSAParamsNotSet);
                }


                int modlen = _rsaParams.Value.Modulus.Length;
                // A signature longer than the modulus is accepted only if every extra leading byte
                // is zero; those bytes are stripped. Example: a 129-byte signature for a 128-byte
                // modulus must start with 0x00 and is cut to its last 128 bytes.
                if( modlen < signatureData.Length )
                {
                    for(int i=0; i<signatureData.Length-modlen; i++)
                    {
                        if( signatureData[i] != 0 )
                        {
                            throw( new CryptographicException( "invalid signature" ) );
                        }
                    }

                    byte[] tsig = signatureData;
                    signatureData = new byte[modlen];
                    Array.Copy( tsig, tsig.Length-modlen, signatureData, 0, modlen );
                }

                // After that, any length other than modlen, including a shorter signature, is
                // rejected.
                if( modlen != signatureData.Length )
                {
                    throw( new CryptographicException( "invalid signature" ) );
                }

                string alg;
                HashAlgorithm hh = ObjectToHashAlg( halg, out alg );
                // The header comes from the resolved name, so halg may be a hash object as well as
                // a string.
                byte[] hdr = HashAlgToHeader( alg );

                 if(rgbHash.Length != hdr[hdr.Length-1])
                 {
                    throw new Exception(ErrorText.InvalidHashSize);
                }

                RsaCalculator rc = new RsaCalculator(_rsaParams.Value);
                String sigdata = ByteTools.ToBinHex( signatureData, "X" );
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // Public-key operation on the signature; the recovered bytes are read from
                // BytesOutput.
                string outstr = rc.DoCrypt( RsaCalculator.KeyType.RsaPublic, RsaCalculator.RsaDir.Decrypt, sigdata );  // E  
                sw.Stop();
                LogProvider.LogMessage(LogProvider.LogPriorities.Detailed, LogProvider.LogSources.All, "VerifyHash.DoCrypt: {0} ms", sw.ElapsedMilliseconds);
                byte[] unwrappedbar = rc.BytesOutput;

                // Plus one for the leading zero
                int unwrappedbarlen = unwrappedbar.Length;
                // The recovered block must be exactly one byte shorter than the modulus, since its
                // leading zero byte does not appear in the number's byte form; any other length
                // fails. Example: modlen 128 needs 127 bytes.
                if(unwrappedbarlen+1 != modlen)
                {
                    throw( new CryptographicException( "message too long" ) );
                }

                // Rebuilds the expected padded block from the given hash, so verification compares
                // whole blocks instead of parsing the recovered one.
                byte[] ppadhash = RsaPkcs1Padding( modlen, hdr, rgbHash);

                for(int i=1;i<modlen;i++)   // plus one for the leading zero
                {
                    // Index i-1 of the recovered bytes lines up with index i of the expected
                    // block, skipping its leading zero; the first mismatch returns false.
                    if( unwrappedbar[i-1] != ppadhash[i] )
                    {
                        return false;
                    }
                }// end for(;;)

                return true;
            }
            catch (Exception e)
            {
                LogProvider.LogMessage(LogProvider.LogPriorities.Essential, LogProvider.LogSources.All, "The following exception occurred while verifying data: {0}", e);
                return false;
            }
        }

		#endregion

    } // end of the class
} // End namespace.
