#!/usr/bin/env bash
# Stops the Wayland desktop stand-in of start.sh (not part of Lorsania), by its recorded process
# ids, newest first. Usage: stubs/wayland/stop.sh [state folder, default /tmp/lorsania-wayland]
state="${1:-/tmp/lorsania-wayland}"
[ -f "$state/pids" ] || exit 0
tac "$state/pids" | while read -r pid; do kill "$pid" 2>/dev/null; done
sleep 0.5
tac "$state/pids" | while read -r pid; do kill -9 "$pid" 2>/dev/null; done
rm -f "$state/pids"
