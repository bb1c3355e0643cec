#!/usr/bin/env bash
# Builds every project in Security.sln and runs the tests under Mono (README: Build and test).
set -euo pipefail
cd "$(dirname "$0")"
# The native stand-ins for the Windows calls on the programs' start paths (stubs/Kernel32, stubs/ole32).
for lib in Kernel32 ole32; do
    mkdir -p "stubs/$lib/bin"
    cc -shared -fPIC -O2 -o "stubs/$lib/bin/lib$lib.so" "stubs/$lib/$lib.c"
done
dotnet build Security.sln -c Release -nologo -v q -clp:ErrorsOnly -p:WarningLevel=0
packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"

log="$(mktemp)"
# The runner gets a process group of its own (setsid), so that only this run is stopped below.
setsid xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/Security.Tests/bin/Release/Security.Tests.dll -noshadow -verbose "$@" > "$log" 2>&1 &
runner=$!
# Mono can hang unloading the test domain while product thread pools still wait for work; the
# run is over once the runner prints "Finished:", so it then gets 60 s to exit and is stopped.
while kill -0 "$runner" 2>/dev/null; do
    if grep -q "^  Finished:" "$log"; then
        for _ in $(seq 60); do kill -0 "$runner" 2>/dev/null || break; sleep 1; done
        kill -- -"$runner" 2>/dev/null || true
        break
    fi
    sleep 2
done
wait "$runner" || true
grep -v "\[STARTING\]\|\[FINISHED\]" "$log" || true
python3 - "$log" <<'PY'
import re, sys
text = open(sys.argv[1], errors="replace").read()
finished = len(re.findall(r"\[FINISHED\]", text))
failed = len(re.findall(r"^\s+\S+ \[FAIL\]", text, re.M))
skipped = len(re.findall(r"^\s+\S+ \[SKIP\]", text, re.M))
print(f"{finished - failed - skipped} passed, {failed} failed, {skipped} skipped")
sys.exit(1 if failed or finished == 0 or "Finished:" not in text else 0)
PY
