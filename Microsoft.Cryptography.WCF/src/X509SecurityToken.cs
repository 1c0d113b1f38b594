/*
 * X.509 token whose single security key is the library's X509AsymmetricSecurityKey, which builds
 * signature formatters straight from the certificate's keys. It also matches local-id references
 * written for either this type or the framework's X509SecurityToken. Instances come from the
 * serializer when reading and from the token provider when sending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IdentityModel.Tokens;
using System.Security.Cryptography.X509Certificates;

namespace Microsoft.Cryptography.WCF
{
    public class X509SecurityToken : System.IdentityModel.Tokens.X509SecurityToken
    {
        /// <summary>
        /// Built lazily on the first read of SecurityKeys and reused after that; null until then.
        /// </summary>
        ReadOnlyCollection<SecurityKey> _securityKeys;
        /// <summary>
        /// Guards the one-time creation of _securityKeys.
        /// </summary>
        private readonly object _syncRoot = new object();

        public X509SecurityToken(X509Certificate2 certificate)
            : base(certificate)
        { }

        public X509SecurityToken(X509Certificate2 certificate, string id)
            : base(certificate, id)
        { }

        public override bool MatchesKeyIdentifierClause(
            SecurityKeyIdentifierClause keyIdentifierClause)
        {
            bool matches = base.MatchesKeyIdentifierClause(keyIdentifierClause);
            if (!matches && keyIdentifierClause is LocalIdKeyIdentifierClause)
            {
                // Example: a clause whose LocalId equals this token's Id and whose OwnerType is
                // the framework token type is accepted here once the base check has returned
                // false.
                return ((LocalIdKeyIdentifierClause)keyIdentifierClause).LocalId == this.Id && (((LocalIdKeyIdentifierClause)keyIdentifierClause).OwnerType == typeof(X509SecurityToken) 
                    || ((LocalIdKeyIdentifierClause)keyIdentifierClause).OwnerType == typeof(System.IdentityModel.Tokens.X509SecurityToken));
            }
            return matches;
        }
        public override ReadOnlyCollection<SecurityKey> SecurityKeys
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the list exists, and
                // the inner test stops two threads that both saw null from building it twice.
                if (_securityKeys == null)
                {
                    lock (_syncRoot)
                    {
                        if (_securityKeys == null)
                        {
                            List<SecurityKey> securityKeys = new List<SecurityKey>(1);
                            // Exactly one key, built from this token's certificate.
                            securityKeys.Add(new X509AsymmetricSecurityKey(this.Certificate));
                            _securityKeys = securityKeys.AsReadOnly();
                        }
                    }
                }
                return _securityKeys;
            }
        }

    }
}
