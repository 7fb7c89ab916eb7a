#!/usr/bin/env bash
# Stand-in for a Wayland desktop session, not part of Lorsania: headless sway (with Xwayland),
# a D-Bus session bus, PipeWire with WirePlumber, xdg-desktop-portal-wlr and xdg-desktop-portal,
# all Debian's own programs. sway runs as an unprivileged user (it refuses root); the rest runs
# as root. Writes <state>/env (to source) and <state>/pids (for stop.sh).
# Usage: stubs/wayland/start.sh [state folder, default /tmp/lorsania-wayland]
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
state="${1:-/tmp/lorsania-wayland}"
user=65534

[ -f "$state/pids" ] && "$here/stop.sh" "$state"
rm -rf "$state"
mkdir -p "$state/run" "$state/home"
chown "$user:$user" "$state/run" "$state/home"
chmod 700 "$state/run"
pids="$state/pids"
: > "$pids"
export XDG_RUNTIME_DIR="$state/run" XDG_CURRENT_DESKTOP=sway XDG_SESSION_TYPE=wayland
export DBUS_SESSION_BUS_ADDRESS="unix:path=$state/run/bus"

wait_for() {
  for _ in $(seq 150); do eval "$1" && return 0; sleep 0.1; done
  echo "wayland stand-in: $2 did not start (logs in $state)" >&2
  "$here/stop.sh" "$state"
  exit 1
}
has_name() {
  dbus-send --session --print-reply --dest=org.freedesktop.DBus /org/freedesktop/DBus \
    org.freedesktop.DBus.NameHasOwner "string:$1" 2>/dev/null | grep -q true
}
start() { # name, command...
  local name=$1; shift
  "$@" > "$state/$name.log" 2>&1 &
  echo $! >> "$pids"
}

gcc -shared -fPIC -O2 -o "$state/screencopy-dmabuf-shim.so" "$here/screencopy-dmabuf-shim.c" -ldl

cat > "$state/sway.conf" <<CONF
output HEADLESS-1 resolution 1280x720
xwayland enable
bar {
  status_command while date +%H:%M:%S; do sleep 1; done
}
# Xwayland lets in only its own user: root (the client) is let in before the display is named.
exec sh -c 'xhost +si:localuser:root && echo "\$DISPLAY" > $state/run/display'
CONF
start sway setpriv --reuid="$user" --regid="$user" --clear-groups \
  env -i HOME="$state/home" XDG_RUNTIME_DIR="$state/run" PATH=/usr/bin:/bin \
  WLR_BACKENDS=headless WLR_LIBINPUT_NO_DEVICES=1 WLR_RENDERER=pixman sway -c "$state/sway.conf"
wait_for '[ -s "$state/run/display" ] && ls "$state"/run/sway-ipc.*.sock >/dev/null 2>&1' sway
WAYLAND_DISPLAY="$(cd "$state/run" && ls wayland-? | head -1)"
SWAYSOCK="$(ls "$state"/run/sway-ipc.*.sock)"
DISPLAY="$(cat "$state/run/display")"
export WAYLAND_DISPLAY SWAYSOCK

start dbus dbus-daemon --session --nofork --nopidfile --address="$DBUS_SESSION_BUS_ADDRESS"
wait_for '[ -S "$state/run/bus" ]' dbus-daemon
start pipewire pipewire
wait_for '[ -S "$state/run/pipewire-0" ]' pipewire
start wireplumber wireplumber
wait_for 'pw-cli ls Client 2>/dev/null | grep -qi wireplumber' wireplumber

cat > "$state/xdpw.conf" <<CONF
[screencast]
output_name=HEADLESS-1
chooser_type=none
max_fps=30
CONF
# Started here rather than by bus activation, so that the preload is kept.
start xdpw env LD_PRELOAD="$state/screencopy-dmabuf-shim.so" /usr/libexec/xdg-desktop-portal-wlr -c "$state/xdpw.conf"
wait_for 'has_name org.freedesktop.impl.portal.desktop.wlr' xdg-desktop-portal-wlr
start permission-store /usr/libexec/xdg-permission-store
wait_for 'has_name org.freedesktop.impl.portal.PermissionStore' xdg-permission-store
start portal /usr/libexec/xdg-desktop-portal
wait_for 'has_name org.freedesktop.portal.Desktop' xdg-desktop-portal

cat > "$state/env" <<ENV
export XDG_RUNTIME_DIR='$XDG_RUNTIME_DIR' XDG_CURRENT_DESKTOP=sway XDG_SESSION_TYPE=wayland
export DBUS_SESSION_BUS_ADDRESS='$DBUS_SESSION_BUS_ADDRESS' WAYLAND_DISPLAY='$WAYLAND_DISPLAY'
export SWAYSOCK='$SWAYSOCK' DISPLAY='$DISPLAY'
ENV
echo "wayland stand-in ready: source $state/env"
