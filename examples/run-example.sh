#!/usr/bin/env bash
# Builds, starts the update-server stand-in (stubs/UpdateServer), runs the CymeTec example with
# http_proxy pointing at it, then stops the stand-in. Usage: bash examples/run-example.sh [licenceCode]
set -e
cd "$(dirname "$0")/.."
dotnet build CMLibraries.sln
port="${UPDATE_SERVER_PORT:-18765}"
mono stubs/UpdateServer/bin/Debug/net48/UpdateServer.exe "$port" stubs/UpdateServer/www > /dev/null &
server=$!
trap 'kill $server' EXIT
for i in $(seq 50); do
  (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
  sleep 0.1
done
http_proxy="http://127.0.0.1:$port" mono examples/CymeTecExample/bin/Debug/net48/CymeTecExample.exe "${1:-CMWK-ABCD-EFGH-JKLM-NPQR}"
