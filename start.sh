#!/bin/sh
# Starts one of the programs with the projector stand-in playing three projectors (two MP-WU5503,
# one LP-EU5002 on 127.0.0.2-4), inside a private network namespace with only loopback, so that
# discovery's multicast never leaves this machine. Without a display it starts Xvfb on :99.
#   ./start.sh [windows|mac] [program arguments...]
# Inside, `ip addr del 127.0.0.N/32 dev lo` takes a projector off the network.
set -e
cd "$(dirname "$0")"
if [ "$1" != "--in-netns" ]; then
    exec unshare -n "$0" --in-netns "$@"
fi
shift
program=${1:-windows}
[ $# -gt 0 ] && shift
ip link set lo up
ip link set lo multicast on
ip route add 224.0.0.0/4 dev lo
# Each projector gets its own address; others in 127/8 do not answer, as on a real network.
ip route del local 127.0.0.0/8 dev lo table local
for n in 2 3 4; do ip addr add 127.0.0.$n/32 dev lo; done
if [ -z "$DISPLAY" ]; then
    Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &
    export DISPLAY=:99
    sleep 1
fi
mono stubs/ProjectorStandin/bin/ProjectorStandin.exe --root "${PROJECTORS:-/tmp/projectors}" \
    127.0.0.2,Projector-1,MP-WU5503,A091,2032,1D02 \
    127.0.0.3,Projector-2,MP-WU5503,A091,2032,1D02 \
    127.0.0.4,Projector-3,LP-EU5002,6111,2032,0500 &
export MONO_IOMAP=all
case "$program" in
    windows) exec mono 002_CloningMac/src/Projector_Data_Cloning_Application/bin/Projector_Data_Cloning_Application.exe "$@" ;;
    *) echo "unknown program: $program" >&2; exit 2 ;;
esac
