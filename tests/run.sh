#!/usr/bin/env bash
# The README's test command: installs Mono and Xvfb, builds the program, the SQL Server stand-in and
# the tests, starts the stand-in on a fresh data folder and runs the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb
dotnet build stubs/SqlServerStub -c Release
dotnet build tests -c Release
data=$(mktemp -d)
dotnet stubs/SqlServerStub/bin/Release/net10.0/SqlServerStub.dll "$data" &
stub=$!
trap 'kill $stub; rm -rf "$data"' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; do sleep 0.2; done
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Release/net48/MQXMLReaderEF.Tests.dll
