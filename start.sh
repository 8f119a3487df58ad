#!/bin/bash
# Starts a program built by tests/run.sh with what it needs on this machine:
#   bash start.sh evdario            EvdaRio (ScanPro Agent)
#   bash start.sh at388config        AT388ConfigUtil
#   bash start.sh device [OPTIONS]   the AT388 reader stand-in (stubs/AT388Device; --help lists options)
# Each runs in its program folder (serial links COM<n>, Log/), with a display (Xvfb :42 when DISPLAY
# is unset), MONO_IOMAP=all and the serial port shim, inside the network namespace "evdario" that
# has only lo, so that the device search's multicast stays on this machine.
set -euo pipefail
top=$(cd "$(dirname "$0")" && pwd)

case "${1:-}" in
    evdario)     dir=EvdaRio/bin/Debug/net48;            exe=EvdaRio.exe ;;
    at388config) dir=AT388ConfigUtil/bin/Debug/net48;    exe=AT388ConfigUtil.exe ;;
    device)      dir=stubs/AT388Device/bin/Debug/net48;  exe=AT388Device.exe ;;
    *) sed -n 2,5p "$0"; exit 2 ;;
esac
shift

if [ ! -e /var/run/netns/evdario ]; then
    ip netns add evdario
    ip netns exec evdario ip link set lo up
    ip netns exec evdario ip link set lo multicast on
    ip netns exec evdario ip route add 224.0.0.0/4 dev lo src 127.0.0.1
fi
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:42
    [ -e /tmp/.X11-unix/X42 ] || { Xvfb :42 -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 & sleep 1; }
fi

cd "$top/$dir"
exec ip netns exec evdario env DISPLAY="$DISPLAY" MONO_IOMAP=all \
    RAPI_DEVICE_PATH="${RAPI_DEVICE_PATH:-/tmp/evdario-pda}" \
    LD_PRELOAD="$top/stubs/SerialPort/libserialshim.so" mono "$exe" "$@"
