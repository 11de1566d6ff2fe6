#!/usr/bin/env bash
# The one test command: installs socat if missing, builds the modem-line library and the whole
# solution, then runs the tests with the library preloaded (serial pairs and the device stand-in
# are started by the tests themselves).
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v socat >/dev/null; then
  apt-get update -qq && apt-get install -y -qq socat >/dev/null
fi
gcc -shared -fPIC -o stubs/modem-lines/modem-lines.so stubs/modem-lines/modem-lines.c -ldl
dotnet build DtmSuite.sln -v quiet -nologo
LD_PRELOAD="$PWD/stubs/modem-lines/modem-lines.so" dotnet test tests/Tests.csproj --no-build -v quiet -nologo --logger "console;verbosity=normal"
