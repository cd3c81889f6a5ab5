#!/usr/bin/env bash
# Builds every project, then runs the xunit tests under Mono; the last line is "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")"
# The public service's address (HostAddress reads it once): the stand-in server that the tests start on this port.
export GITHUB_HOST_URL="${GITHUB_HOST_URL:-http://127.0.0.1:47321/}"
dotnet build GitHub.slnx -nologo -clp:ErrorsOnly || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
out=$(mktemp)
MONO_IOMAP=all mono "$runner" tests/bin/Debug/net48/GitHub.Tests.dll -noshadow -parallel none "$@" 2>&1 | tee "$out"
status=${PIPESTATUS[0]}
total=$(grep -E '^=== TEST EXECUTION SUMMARY ===' -A 20 "$out" | grep -E 'Total: ' | tail -1)
passed=$(( $(echo "$total" | sed -E 's/.*Total: ([0-9]+).*/\1/') - $(echo "$total" | sed -E 's/.*Failed: ([0-9]+).*/\1/') - $(echo "$total" | sed -E 's/.*Skipped: ([0-9]+).*/\1/') ))
failed=$(echo "$total" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
rm -f "$out"
echo "$passed passed, $failed failed"
exit $status
