#!/usr/bin/env bash
# Builds the solution and runs every test. The recording tests grab an X display: Xvfb is
# started when there is none. The tests start the stand-in server of stubs/ themselves.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
dotnet build "$root/Lorsania.slnx" -nologo -v q
pids=()
trap 'kill "${pids[@]}" 2>/dev/null' EXIT
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :97 -screen 0 1280x800x24 -nolisten tcp & pids+=($!)
  export DISPLAY=:97
  sleep 1
fi
dotnet test "$root/Lorsania.slnx" --no-build
