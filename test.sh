#!/usr/bin/env bash
# Builds the solution and runs every test under Mono, then prints "N passed, N failed".
set -eu
cd "$(dirname "$0")"
dotnet build VirtualRadar.slnx -nologo -v quiet
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
set +e
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" VirtualRadar.Tests/bin/Debug/net48/VirtualRadar.Tests.dll -noshadow -xml VirtualRadar.Tests/bin/TestResults.xml
status=$?
set -e
count() { grep -o " $1=\"[0-9]*\"" VirtualRadar.Tests/bin/TestResults.xml | head -1 | grep -o '[0-9]*' || echo 0; }
passed=$(count passed)
failed=$(count failed)
echo "$passed passed, $failed failed"
[ "$status" -eq 0 ] && [ "$passed" -gt 0 ] && [ "$failed" -eq 0 ]
