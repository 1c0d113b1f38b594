/*
 * Algorithm suite that answers every query by forwarding it to another SecurityAlgorithmSuite
 * given at construction, so it reports exactly what the wrapped suite reports. It holds no state
 * of its own beyond that one reference. It adds no checks and changes no value, whether an
 * algorithm name, a key or derivation length, or a key-length test.
 */
using System.ServiceModel.Description;
using System.ServiceModel.Security;

namespace Microsoft.Cryptography.WCF
{
    /// <summary>
    /// This Class is just a wrapper that can warp any other SecurityAlgorithmSuite.
    /// </summary>
    public class SecurityAlgorithmSuiteWrapper : SecurityAlgorithmSuite
    {
        /// <summary>
        /// The wrapped suite that every member reads from; it is set once in the public constructor
        /// and never replaced.
        /// </summary>
        private SecurityAlgorithmSuite _sas;

        /// <summary>
        /// The argument is not checked here, so a null suite only shows up when a member is first
        /// read.
        /// </summary>
        public SecurityAlgorithmSuiteWrapper(SecurityAlgorithmSuite sas)
        {
            _sas = sas;
        }

        /// <summary>
        /// Private, so code outside this class can only build a wrapper around an existing suite.
        /// </summary>
        private SecurityAlgorithmSuiteWrapper()
        { }

        public override string DefaultAsymmetricKeyWrapAlgorithm
        {
            get
            {
                return _sas.DefaultAsymmetricKeyWrapAlgorithm;
            }
        }

        public override string DefaultAsymmetricSignatureAlgorithm
        {
            get
            {
                return _sas.DefaultAsymmetricSignatureAlgorithm;
            }
        }

        public override string DefaultCanonicalizationAlgorithm
        {
            get
            {
                return _sas.DefaultCanonicalizationAlgorithm;
            }
        }

        public override string DefaultDigestAlgorithm
        {
            get
            {
                return _sas.DefaultDigestAlgorithm;
            }
        }

        public override string DefaultEncryptionAlgorithm
        {
            get
            {
                return _sas.DefaultEncryptionAlgorithm;
            }
        }

        /// <summary>
        /// Derivation lengths pass through as the wrapped suite's integers, with no scaling or
        /// defaulting.
        /// </summary>
        public override int DefaultEncryptionKeyDerivationLength
        {
            get
            {
                return _sas.DefaultEncryptionKeyDerivationLength;
            }
        }

        public override int DefaultSignatureKeyDerivationLength
        {
            get
            {
                return _sas.DefaultSignatureKeyDerivationLength;
            }
        }

        public override int DefaultSymmetricKeyLength
        {
            get
            {
                return _sas.DefaultSymmetricKeyLength;
            }
        }

        public override string DefaultSymmetricKeyWrapAlgorithm
        {
            get
            {
                return _sas.DefaultSymmetricKeyWrapAlgorithm;
            }
        }

        public override string DefaultSymmetricSignatureAlgorithm
        {
            get
            {
                return _sas.DefaultSymmetricSignatureAlgorithm;
            }
        }

        /// <summary>
        /// Key-length checks are forwarded too, so the wrapper accepts exactly the asymmetric and
        /// symmetric lengths the wrapped suite accepts.
        /// </summary>
        public override bool IsAsymmetricKeyLengthSupported(int length)
        {
            return _sas.IsAsymmetricKeyLengthSupported(length);
        }

        public override bool IsSymmetricKeyLengthSupported(int length)
        {
            return _sas.IsSymmetricKeyLengthSupported(length);
        }
    }
}
