#!/usr/bin/env bash
# Builds every project in Security.sln and runs the tests under Mono (README: Build and test).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Security.sln -c Release -nologo -v q -clp:ErrorsOnly -p:WarningLevel=0
packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
export MONO_IOMAP=all
results="$(mktemp -d)/results.xml"
status=0
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/Security.Tests/bin/Release/Security.Tests.dll -noshadow -appdomains denied -xml "$results" "$@" || status=$?
python3 - "$results" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $status
