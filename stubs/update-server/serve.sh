#!/usr/bin/env bash
# Stand-in for the update server: puts a MySmallClock.zip made from the built program
# (src/bin/Debug/net48, without config.txt) beside version.json and serves this folder
# on 127.0.0.1 with python3's http.server. Start the program with
#   MYSMALLCLOCK_UPDATE_URL=http://127.0.0.1:PORT/
# to check for updates here. Usage: bash stubs/update-server/serve.sh [PORT]   (default 8765)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
bin="$here/../../src/bin/Debug/net48"
rm -f "$here/MySmallClock.zip"
(cd "$bin" && python3 -m zipfile -c "$here/MySmallClock.zip" $(ls | grep -vx config.txt))
cd "$here"
exec python3 -m http.server "${1:-8765}" --bind 127.0.0.1
