#!/usr/bin/env bash
# Builds the whole solution and runs every test assembly under Mono.
set -e
cd "$(dirname "$0")"
dotnet build CMLibraries.sln
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
mono "$runner" tests/CymeTec.Tests/bin/Debug/net48/CymeTec.Tests.dll \
  tests/CMControlLibrary.Tests/bin/Debug/net48/CMControlLibrary.Tests.dll -noappdomain
