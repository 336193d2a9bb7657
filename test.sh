#!/usr/bin/env bash
# Restores and builds every project, then runs every test under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build NoahClient.slnx
export NOAH_SETTINGS_PATH="${NOAH_SETTINGS_PATH:-$(mktemp -d)}"
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
passed=0; failed=0; rc=0
for dll in tests/*/bin/Debug/net48/*.Tests.dll; do
  out=$(mono "$runner" "$dll" -noshadow 2>&1) || rc=1
  echo "$out"
  total=$(echo "$out" | sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' | tail -1)
  set -- $total
  passed=$((passed + $1 - $2 - $3)); failed=$((failed + $2 + $3))
done
echo "$passed passed, $failed failed"
exit $rc
