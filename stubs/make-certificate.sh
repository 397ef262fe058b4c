#!/bin/sh
# Makes the certificate of the network scanner stand-in (stubs/NetworkScanner), as a network
# scanner's setup would: a self-signed certificate for 127.0.0.1 in directory $1 (default:
# $XDG_CONFIG_HOME/quaroro, where the tests look for it), as scanner.pfx (with its key, empty
# password) for the server and scanner.pem, which is then trusted for Mono clients of this user
# (the same XDG_CONFIG_HOME as the client).
set -e
dir="${1:-${XDG_CONFIG_HOME:-$HOME/.config}/quaroro}"
mkdir -p "$dir"
cd "$dir"
# Mono's TLS checks the host against DNS names only, so 127.0.0.1 is also given as a DNS name.
openssl req -x509 -newkey rsa:2048 -nodes -keyout scanner.key -out scanner.pem -days 3650 \
    -subj "/CN=127.0.0.1" -addext "subjectAltName=IP:127.0.0.1,DNS:127.0.0.1"
# Mono reads only the older PKCS#12 encryption (SHA1 and 3DES), not OpenSSL 3's default.
openssl pkcs12 -export -in scanner.pem -inkey scanner.key -out scanner.pfx -passout pass: \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
rm -f scanner.key
cert-sync --user scanner.pem
