#!/usr/bin/env bash
# Starts the stand-in services (Azurite and the server stand-in), then runs the tests ("test")
# or the app on the headless host ("start"), and stops the services afterwards.
set -u
cd "$(dirname "$0")/.."
bash stubs/services.sh start || exit 1
trap 'bash stubs/services.sh stop' EXIT
case "${1:-test}" in
  test) dotnet test LorvezaComTHS.slnx ;;
  start) dotnet run --project stubs/Host ;;
  *) echo "usage: stubs/run.sh test|start" >&2; exit 2 ;;
esac
