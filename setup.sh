#!/bin/sh
# Installs what the build and the programs need on this machine. Safe to run twice.
set -e
cd "$(dirname "$0")"
SUDO=
[ "$(id -u)" -eq 0 ] || SUDO=sudo

# Mono from Debian's packages runs the net48 programs and tests.
if ! command -v mono >/dev/null 2>&1; then
    $SUDO apt-get update
    DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y mono-devel
fi

# The crypto names of Microsoft.Cryptography (RSABase and the signature descriptions) go into Mono's machine.config.
MACHINE_CONFIG=/etc/mono/4.5/machine.config
if ! grep -q 'name="RSABase"' "$MACHINE_CONFIG"; then
    $SUDO python3 - "$MACHINE_CONFIG" Microsoft.Cryptography/cryptoNameMapping.config <<'PY'
import re, sys
target, ours = sys.argv[1], open(sys.argv[2]).read()
text = open(target).read()
for tag, end in (("cryptoClass", "</cryptoClasses>"), ("nameEntry", "</cryptoNameMapping>")):
    entries = "".join("\t\t\t\t" + e + "\n" for e in re.findall("<" + tag + " [^>]*/>", ours))
    text = re.sub("(?m)^[ \t]*" + end, lambda m: entries + m.group(0), text, count=1)
open(target, "w").write(text)
PY
fi

# Certificates in Mono's CurrentUser stores: both with their keys in My, the service certificate in
# TrustedPeople, and the client certificate in the root store (Trust), as Mono's WCF service checks
# the client certificate by its chain.
for name in TestUser01 WcfService01; do
    certmgr -importKey -c -p PFX_PASSWORD_PLACEHOLDER My certificates/$name.pfx >/dev/null
    certmgr -add -c My certificates/$name.cer >/dev/null
done
certmgr -add -c Trust certificates/TestUser01.cer >/dev/null
TRUSTED_PEOPLE="${XDG_CONFIG_HOME:-$HOME/.config}/.mono/certs/TrustedPeople"
mkdir -p "$TRUSTED_PEOPLE"
cp certificates/WcfService01.cer "$TRUSTED_PEOPLE/"
