#!/bin/bash
# Builds the solution and runs every test assembly (bin/*.Tests/*.Tests.dll) with the xunit console runner
# under Mono and Xvfb, each assembly in a process of its own.
cd "$(dirname "$0")/.."
dotnet build TalvoNix.sln -nologo -v q -clp:ErrorsOnly || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe) || exit 1
export MONO_IOMAP=all
status=0
for dll in bin/*.Tests/*.Tests.dll; do
  xvfb-run -a mono "$runner" "$dll" -noshadow -parallel none || status=1
done
exit $status
