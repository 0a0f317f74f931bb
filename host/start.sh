#!/usr/bin/env bash
# Starts the game: the game-server stand-in on 127.0.0.1 in the background, then the host in the
# foreground (commands on standard input). Game files go to run/data, the server's to run/server.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p run
export GAME_SERVER_PORT="${GAME_SERVER_PORT:-8642}"
dotnet build -v q -nologo stubs/GameServer/GameServer.csproj > /dev/null
dotnet build -v q -nologo host/Host.csproj > /dev/null
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --port "$GAME_SERVER_PORT" --data run/server > run/server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 50); do grep -q listening run/server.log 2>/dev/null && break; sleep 0.1; done
dotnet host/bin/Debug/net10.0/Host.dll --data run/data "$@"
