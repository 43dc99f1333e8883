#!/usr/bin/env bash
# Installs what is missing, builds both parts, the stand-ins and the example, and runs all tests
# under Mono and Xvfb. The last line is "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")/.."

need=""
for p in mono-devel libmono-system-windows-forms4.0-cil libmono-system-management4.0-cil xvfb xauth; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi

dotnet build -nologo -v q tests/Tests.csproj
dotnet build -nologo -v q 002_ObveRo/Example/Example.csproj

packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
out=$(mktemp)
set +e
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/Tests.dll -noappdomain 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
set -e
summary=$(grep -E 'Total: [0-9]+' "$out" | tail -n 1)
count() { echo "$summary" | sed -E "s/.*$1: ([0-9]+).*/\1/"; }
if [ -z "$summary" ]; then
    echo "0 passed, 1 failed"
    exit 1
fi
echo "$(( $(count Total) - $(count Errors) - $(count Failed) - $(count Skipped) )) passed, $(( $(count Errors) + $(count Failed) )) failed"
exit $rc
