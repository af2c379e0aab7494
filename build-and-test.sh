#!/usr/bin/env bash
# Builds every project of the solution and runs all tests under Mono (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Enterprise.sln -nologo -v:q
export MONO_IOMAP=all
xvfb-run -a mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Debug/net48/Enterprise.Tests.dll -parallel none
