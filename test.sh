#!/usr/bin/env bash
# Builds and tests everything on a fresh machine: installs Mono, chrony and Xvfb when they are
# missing, starts the NTP server on 127.0.0.1 (serving only, never touching the clock), points
# the installer's time server at it, builds the solution and runs every test.
set -euo pipefail
cd "$(dirname "$0")"

missing=""
for package in mono-devel chrony xvfb; do
  dpkg-query -W -f='${Status}' "$package" 2>/dev/null | grep -q 'ok installed' || missing="$missing $package"
done
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

grep -q ' ptbtime1.ptb.de$' /etc/hosts || echo '127.0.0.1 ptbtime1.ptb.de' >> /etc/hosts

ntp=/tmp/barracuda-chrony
if ! pgrep -f "chronyd -x -f $ntp/chrony.conf" >/dev/null; then
  mkdir -p $ntp
  rm -f $ntp/chronyd.pid
  printf '%s\n' 'local stratum 8' 'allow 127.0.0.1' 'bindaddress 127.0.0.1' 'cmdport 0' \
    "pidfile $ntp/chronyd.pid" "driftfile $ntp/drift" > $ntp/chrony.conf
  chronyd -x -f $ntp/chrony.conf
fi

dotnet build barracuda.sln
dotnet test barracuda.sln --no-build
