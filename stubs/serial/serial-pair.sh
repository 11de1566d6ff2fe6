#!/usr/bin/env bash
# Stand-in for a serial cable: socat links two pseudo-terminals, one for the communication DTM's
# COM port and one for the device stand-in.
#   serial-pair.sh start END_A END_B   links END_A and END_B (paths of the links to create)
#   serial-pair.sh stop END_A          stops the pair started for END_A
set -euo pipefail
case "${1:-}" in
  start)
    a=$2; b=$3
    if ! command -v socat >/dev/null; then
      apt-get update -qq && apt-get install -y -qq socat >/dev/null
    fi
    socat pty,raw,echo=0,link="$a" pty,raw,echo=0,link="$b" &
    echo $! > "$a.pid"
    for _ in $(seq 50); do [ -e "$a" ] && [ -e "$b" ] && exit 0; sleep 0.1; done
    echo "serial pair $a <-> $b did not come up" >&2; exit 1 ;;
  stop)
    a=$2
    [ -f "$a.pid" ] && kill "$(cat "$a.pid")" 2>/dev/null || true
    rm -f "$a.pid" ;;
  *)
    echo "usage: $0 start END_A END_B | stop END_A" >&2; exit 2 ;;
esac
