#!/bin/bash
# Installs what the build, the tests and the program need on this machine (Debian packages), then
# starts the stand-in Connection server. Safe to run again.
set -e
here=$(cd "$(dirname "$0")" && pwd)
packages="mono-devel xvfb xauth libgdiplus unixodbc odbc-postgresql postgresql sqlite3 x11-utils"
missing=""
for p in $packages; do
    dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "ok installed" || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
bash "$here/server/start.sh"
