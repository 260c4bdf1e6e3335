#!/bin/bash
# Stand-in for the card terminal, a device: answers each request line with that line and " OK".
# Listens on TCP port 8888; given a path, also bridges a pseudo-terminal at that path to itself (the serial cable).
answer="SYSTEM:sed -u \"'s/\$/ OK/'\"" # socat takes off the double quotes, sh the single ones
socat TCP-LISTEN:8888,reuseaddr,fork "$answer" &
if [ -n "$1" ]; then
  rm -f "$1" # a link left by a stopped bridge
  socat PTY,link="$1",raw,echo=0 "$answer" &
  until [ -e "$1" ]; do sleep 0.1; done
  exec 3<>"$1" # held open, so the bridge outlives each program that opens and closes the port
fi
wait
