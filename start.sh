#!/bin/sh
# Starts one of the programs with the projector stand-in playing three projectors (two MP-WU5503,
# one LP-EU5002, on 127.0.0.2-4), inside a private network namespace (stubs/netns.sh).
#   ./start.sh [windows|mac] [program arguments...]
cd "$(dirname "$0")"
program=${1:-windows}
[ $# -gt 0 ] && shift
case "$program" in
    windows) exe=002_CloningMac/src/Projector_Data_Cloning_Application/bin/Projector_Data_Cloning_Application.exe ;;
    mac) exe=002_CloningMac/src/Cloning_Mac/bin/Cloning_Mac.exe ;;
    *) echo "unknown program: $program" >&2; exit 2 ;;
esac
exec stubs/netns.sh sh -c '
    for n in 2 3 4; do ip addr add 127.0.0.$n/32 dev lo; done
    mono stubs/ProjectorStandin/bin/ProjectorStandin.exe --root "${PROJECTORS:-/tmp/projectors}" \
        127.0.0.2,Projector-1,MP-WU5503,A091,2032,1D02 \
        127.0.0.3,Projector-2,MP-WU5503,A091,2032,1D02 \
        127.0.0.4,Projector-3,LP-EU5002,6111,2032,0500 &
    standin=$!
    MONO_IOMAP=all mono "$0" "$@"
    kill $standin' "$exe" "$@"
