#!/usr/bin/env bash
# Builds the solution and runs every test. The X11 recording tests grab a display: Xvfb is started
# when there is none. The Wayland recording test runs on the desktop stand-in of stubs/wayland,
# started here. The tests start the stand-in server of stubs/ themselves.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
dotnet build "$root/Lorsania.slnx" -nologo -v q
pids=()
cleanup() {
  kill "${pids[@]}" 2>/dev/null
  "$root/stubs/wayland/stop.sh" /tmp/lorsania-wayland-tests
}
trap cleanup EXIT
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :97 -screen 0 1280x800x24 -nolisten tcp & pids+=($!)
  export DISPLAY=:97
  sleep 1
fi
"$root/stubs/wayland/start.sh" /tmp/lorsania-wayland-tests
# libpipewire reads XDG_RUNTIME_DIR from the process's own environment; the test sets the rest.
export LORSANIA_WAYLAND_ENV=/tmp/lorsania-wayland-tests/env
export XDG_RUNTIME_DIR=/tmp/lorsania-wayland-tests/run
dotnet test "$root/Lorsania.slnx" --no-build
