#!/usr/bin/env bash
# Starts the Klipy stand-in on loopback and the example palette pointed at it. The stand-in accepts
# the key in KLIPY_API_KEY (demo-key unless set); give the same key to Olive through `settings {json}`.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Olive.slnx --nologo -v q >&2
port=${KLIPY_PORT:-5071}
dotnet stubs/KlipyServer/bin/Debug/net10.0/KlipyServer.dll --urls "http://127.0.0.1:$port" --ApiKey "${KLIPY_API_KEY:-demo-key}" >/dev/null &
server=$!
trap 'kill $server' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
KLIPY_BASE_URL="http://127.0.0.1:$port" dotnet example/bin/Debug/net10.0/Olive.Example.dll
