#!/usr/bin/env bash
# Stand-in for the download server downloads.brimetor.example, on this machine; run as root.
# It points that name at 127.0.0.1, makes a self-signed certificate for it that Mono trusts, and
# serves this folder over HTTPS on port 443 with OpenSSL's own web server, in the background:
#   software/calendrier-excel-addin/latest.json  the software manifest, with a newer version
#   data/vacances.json                           the library's shipped dataset, as revision 2
# A second run finds it running and does nothing. To stop it: kill "$(cat /var/lib/brimetor-update-server/pid)"
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
state=/var/lib/brimetor-update-server
host=downloads.brimetor.example

if [ -f "$state/pid" ] && grep -qs s_server "/proc/$(cat "$state/pid")/cmdline"; then
  exit 0
fi

mkdir -p "$state" "$here/data"
grep -q " $host\$" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts

if [ ! -f "$state/cert.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=$host" -addext "subjectAltName=DNS:$host" \
    -keyout "$state/key.pem" -out "$state/cert.pem" 2>/dev/null
fi
if ! cmp -s "$state/cert.pem" "/usr/local/share/ca-certificates/$host.crt"; then
  cp "$state/cert.pem" "/usr/local/share/ca-certificates/$host.crt"
  update-ca-certificates >/dev/null 2>&1
  cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
fi

sed 's/^  "revision": 1,$/  "revision": 2,/' "$here/../../Brimetor.Calendrier/src/Data/vacances.json" > "$here/data/vacances.json"

cd "$here"
nohup openssl s_server -quiet -WWW -accept 443 -cert "$state/cert.pem" -key "$state/key.pem" > "$state/server.log" 2>&1 &
echo $! > "$state/pid"
for _ in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && exit 0
  sleep 0.1
done
echo "The update server stand-in did not start: see $state/server.log" >&2
exit 1
