#!/usr/bin/env bash
# Starts the game from the example (the engine's part) with the server stand-in on loopback.
# Typed commands come from standard input; the first scene is "start", or the one given.
# Settings: BMS_DATA (the data folder, ./data), BMS_DEVICE (the device id), BMS_PORT (8765),
# BMS_VERSION (what the update server answers, 1.0). A server already on BMS_PORT is used as it is.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${BMS_PORT:-8765}
dotnet build "$here/example" -v q -nologo > /dev/null
dotnet build "$here/stubs/server" -v q -nologo > /dev/null
if ! (exec 3<> "/dev/tcp/127.0.0.1/$port") 2> /dev/null; then
  dotnet "$here/stubs/server/bin/Debug/net10.0/server.dll" "$port" "${BMS_VERSION:-1.0}" > /dev/null &
  server=$!
  trap 'kill $server' EXIT
  until (exec 3<> "/dev/tcp/127.0.0.1/$port") 2> /dev/null; do sleep 0.2; done
fi
http_proxy=http://127.0.0.1:$port dotnet "$here/example/bin/Debug/net10.0/example.dll" "$@"
