#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, then runs the tests under Xvfb with the port
# shim, in a temporary HOME and working folder (settings and lic.key land there).
set -e
cd "$(dirname "$0")/.."
bash stubs/start.sh --build
dotnet build tests/Tests.csproj -nologo -v q
packages=$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
tests="$PWD/tests/bin/Debug/net48/Tests.dll"
shim="$PWD/stubs/bin/ptyshim.so"
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
cd "$work"
HOME="$work" LD_PRELOAD="$shim" xvfb-run -a mono "$runner" "$tests" -noshadow -parallel none "$@"
