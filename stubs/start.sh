#!/usr/bin/env bash
# The start: setup, build, then Talrovo.exe under Mono in run/, with nl-BE, stubs/ on PATH (the browser
# stand-in) and under Xvfb when there is no display.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/stubs/setup.sh"
dotnet build "$root/src/Talrovo/Talrovo.csproj" -nologo -v q
mkdir -p "$root/run"
cd "$root/run"
export LANG=nl_BE.UTF-8 PATH="$root/stubs:$PATH"
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a -s "-screen 0 1024x768x24 -noreset" mono "$root/src/Talrovo/bin/Debug/net48/Talrovo.exe"
fi
exec mono "$root/src/Talrovo/bin/Debug/net48/Talrovo.exe"
