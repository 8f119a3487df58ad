#!/bin/bash
# Installs what is missing, builds everything and runs the tests: Windows Forms under Xvfb,
# inside a network namespace with only lo, so the device search's multicast stays on this machine.
set -euo pipefail
cd "$(dirname "$0")/.."

need=""
for pair in mono-complete:mono xvfb:Xvfb matchbox-window-manager:matchbox-window-manager socat:socat gcc:gcc iproute2:ip; do
    command -v "${pair#*:}" >/dev/null || need="$need ${pair%%:*}"
done
if [ -n "$need" ]; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $need
fi

gcc -shared -fPIC -O2 -o stubs/SerialPort/libserialshim.so stubs/SerialPort/serialshim.c -ldl
dotnet build EvdaRio.slnx

ns=evdario-test-$$
home=$(mktemp -d)    # the tests' own registry: Mono keeps it under HOME
cleanup() {
    ip netns del "$ns" 2>/dev/null || true
    rm -rf "$home"
    [ -n "${xvfb:-}" ] && kill "$wm" "$xvfb" 2>/dev/null || true
}
trap cleanup EXIT
if [ -z "${DISPLAY:-}" ]; then
    Xvfb :87 -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 &
    xvfb=$!
    export DISPLAY=:87
    for _ in $(seq 50); do [ -e /tmp/.X11-unix/X87 ] && break; sleep 0.2; done
    # A window manager makes a window active, which SendKeys types into.
    matchbox-window-manager -use_titlebar no >/dev/null 2>&1 &
    wm=$!
fi

ip netns add "$ns"
ip netns exec "$ns" ip link set lo up
ip netns exec "$ns" ip link set lo multicast on
ip netns exec "$ns" ip route add 224.0.0.0/4 dev lo src 127.0.0.1
ip netns exec "$ns" env HOME="$home" DOTNET_CLI_HOME="$HOME" MONO_IOMAP=all LD_PRELOAD="$PWD/stubs/SerialPort/libserialshim.so" \
    dotnet test tests/EvdaRio.Tests --no-build "$@"
