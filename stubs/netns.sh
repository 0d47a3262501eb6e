#!/bin/sh
# Runs a command inside a private network namespace that has only loopback, so that discovery's
# multicast and every projector address stay on this machine (../shared/NOTES.md section 5).
# Only addresses put on lo answer (`ip addr add 127.0.0.N/32 dev lo`), as on a real network. They
# are also this PC's own addresses here, so a projector is switched off by dropping its packets
# (`iptables -A INPUT -s 127.0.0.N -j DROP; iptables -A INPUT -d 127.0.0.N -j DROP`), not by
# removing its address.
# Without a display it starts Xvfb for the command.
if [ "$1" != "--inside" ]; then
    exec unshare -n "$0" --inside "$@"
fi
shift
set -e
ip link set lo up
ip link set lo multicast on
ip route add 224.0.0.0/4 dev lo
ip route del local 127.0.0.0/8 dev lo table local
if [ -z "$DISPLAY" ]; then
    displayfile=$(mktemp)
    Xvfb -displayfd 3 -screen 0 1280x1024x24 3>"$displayfile" >/dev/null 2>&1 &
    xvfb=$!
    while [ ! -s "$displayfile" ]; do sleep 0.1; done
    export DISPLAY=:$(cat "$displayfile")
fi
status=0
"$@" || status=$?
[ -n "$xvfb" ] && kill $xvfb
exit $status
