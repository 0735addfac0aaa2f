#!/usr/bin/env bash
# EMSLog under Mono, with the SQL Server stand-in of stubs/SqlServer:
#   ./run.sh test              build, then run the tests against the stand-in on a fresh data folder
#   ./run.sh start [ADDRESS]   build, then serve ILog at ADDRESS (default http://localhost:8731/EMSLog)
#                              on the databases kept in data/, until stopped
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
temporary=""
trap 'kill ${server:-} ${host:-} 2>/dev/null; rm -rf "$temporary"' EXIT
trap 'exit 130' INT TERM

# Starts the stand-in on the data folder $1, first running the scripts after it; waits until it listens.
start_server() {
    dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$@" > "$1/server.log" 2>&1 &
    server=$!
    until grep -q listening "$1/server.log"; do
        kill -0 $server 2>/dev/null || { cat "$1/server.log"; exit 1; }
        sleep 0.5
    done
}

case "${1:-}" in
test)
    dotnet build EMSLog.sln
    temporary=$(mktemp -d)
    start_server "$temporary" sql/EMSLog.sql
    xvfb-run -a mono tests/EMSLog.Tests/bin/Debug/net48/EMSLog.Tests.exe
    ;;
start)
    dotnet build EMSLog.sln
    schema=()
    [ -d data ] || schema=(sql/EMSLog.sql)
    mkdir -p data
    start_server data "${schema[@]}"
    mono example/EMSLogHost/bin/Debug/net48/EMSLogHost.exe "${@:2}" &
    host=$!
    wait $host
    ;;
*)
    echo "usage: ./run.sh test | ./run.sh start [ADDRESS]" >&2
    exit 2
    ;;
esac
