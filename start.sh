#!/usr/bin/env bash
# Starts the stand-in Sacco server (stubs/SaccoApi) on 127.0.0.1 and the phone stand-in (stubs/Device)
# with the app pointed at it. The phone prints the page and reads commands from standard input (a file
# can be piped in); the server's lines, among them "SMS to <phone>: <text>" with login codes, show up
# prefixed with [server]. The server stops when the phone does. PORT=5081 ./start.sh picks another port.
set -euo pipefail
cd "$(dirname "$0")"
port="${PORT:-5080}"
out=bin/Debug/net10.0

dotnet build stubs/SaccoApi/SaccoApi.csproj -nologo -v quiet -clp:NoSummary >&2
dotnet build stubs/Device/Device.csproj -nologo -v quiet -clp:NoSummary >&2

answers() { (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }
if answers; then echo "Port $port is taken; start with PORT=<another port> $0" >&2; exit 1; fi

dotnet "stubs/SaccoApi/$out/SaccoApi.dll" --urls "http://127.0.0.1:$port" > >(sed -u 's/^/[server] /') 2>&1 &
server=$!
trap 'kill "$server" 2>/dev/null || true' EXIT

for _ in $(seq 100); do
  answers && break
  kill -0 "$server" 2>/dev/null || { echo "The server did not start." >&2; exit 1; }
  sleep 0.2
done
answers || { echo "The server does not answer on port $port." >&2; exit 1; }

SACCO_API_URL="http://127.0.0.1:$port/api/" dotnet "stubs/Device/$out/Device.dll"
