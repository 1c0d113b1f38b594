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
