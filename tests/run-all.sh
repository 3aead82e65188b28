#!/bin/bash
# Builds the solution and runs every test assembly (bin/*.Tests/*.Tests.dll) with the xunit console runner under Mono.
set -e
cd "$(dirname "$0")/.."
dotnet build TalvoNix.sln -nologo -v q -clp:ErrorsOnly
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export MONO_IOMAP=all
xvfb-run -a mono "$runner" bin/*.Tests/*.Tests.dll -noshadow -parallel none
