#!/usr/bin/env bash
# Starts and stops the local stand-ins of the app's outside services, on loopback only:
#   Azurite (Azure Blob storage, blob service only)  http://127.0.0.1:10000
#   the REST backend stand-in (stubs/Server)         http://127.0.0.1:5080/api
# Usage: stubs/services.sh start|stop
# THS_SERVER_PORT, THS_BLOB_PORT: other ports (the app then needs THS_API_BASE and THS_BLOB_CONNECTION).
# THS_SERVICES_DIR: folder for pids, logs and Azurite's data (default: $TMPDIR or /tmp, /ths-services).
# THS_LATEST_APP_VERSION: passed on to the server stand-in (see stubs/Server/Program.cs).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
run="${THS_SERVICES_DIR:-${TMPDIR:-/tmp}/ths-services}"
server_port="${THS_SERVER_PORT:-5080}"
blob_port="${THS_BLOB_PORT:-10000}"
mkdir -p "$run/azurite"

alive() { [ -f "$run/$1.pid" ] && kill -0 "$(cat "$run/$1.pid")" 2>/dev/null; }

wait_for() {
    for _ in $(seq 1 120); do
        if curl -s -o /dev/null "$2"; then return 0; fi
        if ! alive "$1"; then break; fi
        sleep 0.5
    done
    echo "$1 does not answer at $2; see $run/$1.log" >&2
    return 1
}

start() {
    if ! alive azurite; then
        [ -x "$here/node_modules/.bin/azurite-blob" ] || (cd "$here" && npm ci --no-audit --no-fund)
        "$here/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort "$blob_port" \
            --location "$run/azurite" --skipApiVersionCheck --silent > "$run/azurite.log" 2>&1 &
        echo $! > "$run/azurite.pid"
    fi
    if ! alive server; then
        dotnet build "$here/Server/Server.csproj" -c Release -nologo -v q > "$run/server-build.log" 2>&1 \
            || { cat "$run/server-build.log" >&2; return 1; }
        dotnet "$here/Server/bin/Release/net10.0/Lorveza.Com.THS.Server.dll" --urls "http://127.0.0.1:$server_port" \
            > "$run/server.log" 2>&1 &
        echo $! > "$run/server.pid"
    fi
    wait_for azurite "http://127.0.0.1:$blob_port/"
    wait_for server "http://127.0.0.1:$server_port/api/ping"
    echo "services started (pids in $run)"
}

stop() {
    for name in server azurite; do
        if alive "$name"; then
            pid="$(cat "$run/$name.pid")"
            kill "$pid"
            for _ in $(seq 1 40); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
        fi
        rm -f "$run/$name.pid"
    done
    echo "services stopped"
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
