#!/usr/bin/env bash
# Builds every project of the solution and runs all tests under Mono (see README.md).
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Enterprise.sln -nologo -v:q || exit 1
export MONO_IOMAP=all
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
tests=tests/bin/Debug/net48/Enterprise.Tests.dll
rc=0
# Part027's rig drives the process-wide firmware simulator and micro-controller singletons that
# other parts' tests also start and stop, so its tests run in a process of their own. Every wait in
# a test has its own bound; a test process that still outlives its time limit is ended and fails.
xvfb-run -a timeout 2400 mono "$runner" "$tests" -parallel none -nonamespace Enterprise.Tests.Part027 || rc=1
xvfb-run -a timeout 1800 mono "$runner" "$tests" -parallel none -namespace Enterprise.Tests.Part027 || rc=1
exit $rc
