#!/usr/bin/env bash
# Builds the web project and the tests, then runs the tests under Mono; the last line is "tests: N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -v q -nologo || exit 1
cd tests/bin
result="$PWD/TestResult.xml"; rm -f "$result"
mono "$HOME/.nuget/packages/nunit.consolerunner/3.16.3/tools/nunit3-console.exe" tests.dll --result="$result" --workers=1 --inprocess 2>&1
rc=$?
# Mono may crash while the runner shuts down, after the results are written: the result file decides then.
count() { sed -n "s/.*<test-run [^>]* $1=\"\([0-9]*\)\".*/\1/p" "$result" 2>/dev/null | head -1; }
total=$(count total); passed=$(count passed); failed=$(count failed)
echo "tests: ${passed:-0} passed, ${failed:-0} failed"
[ -n "$total" ] && [ "$total" -gt 0 ] && exit $(( failed > 0 ? 1 : 0 ))
exit $(( rc == 0 ? 1 : rc ))
