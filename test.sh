#!/usr/bin/env bash
# Builds the web project and the tests, then runs the tests under Mono; the last line is "tests: N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -v q -nologo || exit 1
cd tests/bin
mono "$HOME/.nuget/packages/nunit.consolerunner/3.16.3/tools/nunit3-console.exe" tests.dll --noresult --workers=1 | tee /tmp/td-tests.log
rc=${PIPESTATUS[0]}
line=$(grep -m1 "Test Count:" /tmp/td-tests.log || true)
passed=$(echo "$line" | sed -n 's/.*Passed: \([0-9]*\).*/\1/p'); failed=$(echo "$line" | sed -n 's/.*Failed: \([0-9]*\).*/\1/p')
echo "tests: ${passed:-0} passed, ${failed:-0} failed"
# Mono may crash while the runner shuts down, after the summary: the summary decides then.
[ -n "$line" ] && exit $(( failed > 0 ? 1 : 0 ))
exit $rc
