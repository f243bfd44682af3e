#!/usr/bin/env bash
# Installs what is missing, builds the program and its tests, and runs every test under Mono on an
# X display (xvfb), in a network namespace of its own where the host name stands for 127.0.0.1, so
# the status page is asked there. Ends with "N passed, N failed" and exits non-zero when one fails.
set -euo pipefail
cd "$(dirname "$0")/.."

packages="mono-devel libgdiplus xvfb xauth iproute2 util-linux gcc"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi

dotnet build tests/PribeZa.Tests.csproj -c Release
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"

work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
mkdir "$work/root" "$work/tmp"
export MONO_IOMAP=all PRIBEZA_WINROOT="$work/root" TMPDIR="$work/tmp" MONO_EVENTLOG_TYPE="local:$work/eventlog"
status=0
unshare -n sh -c "ip link set lo up && xvfb-run -a mono '$runner' tests/bin/Release/net48/PribeZa.Tests.dll -noshadow" \
    2>&1 | tee "$work/log" || status=$?

totals=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$work/log" | tail -n 1 | tr -dc '0-9 ')
if [ -z "$totals" ]; then
    echo "0 passed, 1 failed"
    exit 1
fi
set -- $totals
echo "$(($1 - $2 - $3 - $4)) passed, $(($2 + $3)) failed"
[ "$status" -eq 0 ] && [ $(($2 + $3)) -eq 0 ]
