#!/usr/bin/env bash
# Stand-in for the cloud services: points their host names at this machine, makes the server's
# certificate the first time and has it trusted beside the machine's own, starts the server on
# 127.0.0.1:443 with the data file given first, runs the rest of the command line beside it and
# stops the server when that ends.
# usage: stubs/CloudServices/run.sh <data.json> <command> [arguments...]
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
data="$(realpath "$1")"
shift
hosts="www.googleapis.com oauth2.googleapis.com graph.microsoft.com outlook.office365.com"
for host in $hosts; do
  grep -qE "^127\.0\.0\.1[[:space:]]+$host\$" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done
cert=/usr/local/share/ca-certificates/cloud-services-stand-in.crt
key=/etc/ssl/private/cloud-services-stand-in.key
if [ ! -f "$cert" ] || [ ! -f "$key" ]; then
  names="$(for host in $hosts; do printf 'DNS:%s,' "$host"; done)"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=cloud services stand-in" \
    -addext "subjectAltName=${names%,}" -keyout "$key" -out "$cert" 2>/dev/null
  update-ca-certificates >/dev/null 2>&1
fi
dotnet build "$here/CloudServices.csproj" -nologo -v q >/dev/null
CLOUD_DATA="$data" ASPNETCORE_URLS="https://127.0.0.1:443" Logging__LogLevel__Default=Warning \
  Kestrel__Certificates__Default__Path="$cert" Kestrel__Certificates__Default__KeyPath="$key" \
  dotnet "$here/bin/Debug/net10.0/CloudServices.dll" &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for _ in $(seq 100); do
  (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && break
  kill -0 $server 2>/dev/null || { echo "the cloud services stand-in did not start" >&2; exit 1; }
  sleep 0.2
done
"$@"
