#!/usr/bin/env bash
# Starts the stand-ins of stubs/ (evidence API and RFC 3161 TSA, not the real servers) and the
# client against them: settings.json next to the client points at the stand-in on 127.0.0.1,
# Debian's ffmpeg is linked where the client looks for its bundled one, and Xvfb gives a display
# where there is none. With LORSANIA_DESKTOP=wayland the client runs on the Wayland desktop
# stand-in of stubs/wayland instead (its window through Xwayland, XDG_SESSION_TYPE=wayland), so
# the session is recorded through the ScreenCast portal and PipeWire.
# Usage: stubs/run.sh [data folder of the stand-in]
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
port="${LORSANIA_STANDIN_PORT:-5080}"
data="${1:-$root/stand-in-data}"

dotnet build "$root/Lorsania.slnx" -nologo -v q
client="$root/Lorsania.Client/bin/Debug/net10.0"
mkdir -p "$client/bin"
ln -sf "$(command -v ffmpeg)" "$client/bin/ffmpeg-linux"
printf '{ "ApiBaseUrl": "http://127.0.0.1:%s", "TsaUrl": "http://127.0.0.1:%s/tsr" }\n' "$port" "$port" > "$client/settings.json"

pids=()
cleanup() {
  kill "${pids[@]}" 2>/dev/null
  [ "${LORSANIA_DESKTOP:-}" != wayland ] || "$root/stubs/wayland/stop.sh"
}
trap cleanup EXIT
if [ "${LORSANIA_STANDIN:-1}" = 1 ]; then
  dotnet "$root/stubs/Lorsania.StandIns/bin/Debug/net10.0/Lorsania.StandIns.dll" --urls "http://127.0.0.1:$port" --data "$data" &
  pids+=($!)
  # The client loads its cases and syncs once, at start: it starts when the stand-in answers,
  # or the script ends when the stand-in has exited or is still silent after 30 s.
  tries=0
  until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do
    kill -0 "${pids[-1]}" 2>/dev/null && [ $((tries += 1)) -le 150 ] \
      || { echo "stubs/run.sh: the stand-in does not answer on 127.0.0.1:$port" >&2; exit 1; }
    sleep 0.2
  done
fi
if [ "${LORSANIA_DESKTOP:-}" = wayland ]; then
  "$root/stubs/wayland/start.sh"
  source /tmp/lorsania-wayland/env
elif [ -z "${DISPLAY:-}" ]; then
  Xvfb :77 -screen 0 1280x800x24 -nolisten tcp & pids+=($!)
  export DISPLAY=:77
  sleep 1
fi
dotnet "$client/Lorsania.Client.dll"
