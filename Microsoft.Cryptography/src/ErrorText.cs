/*
 * Constant messages shared by the RSA classes; the tests match on fragments such as "not set",
 * "size", "not supported" and "too short", so rewording these strings breaks those assertions.
 */
namespace Microsoft.Cryptography
{
    /// <summary>
    /// Messages of the exceptions thrown by the RSA classes.
    /// </summary>
    internal static class ErrorText
    {
        public const string RSAParamsNotSet = "The RSA parameters are not set.";
        public const string InvalidRSAParams = "The RSA parameters need at least a modulus and an exponent.";
        public const string InvalidHashSize = "The hash value does not have the size of the hash algorithm.";
        public const string RSAKeyTooShort = "The RSA key is too short for the hash algorithm.";
        public const string HashAlgNotSupported = "The hash algorithm is not supported.";
    }
}
