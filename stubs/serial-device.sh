#!/usr/bin/env bash
# Stand-in for the chain viewer's serial device: socat makes a pseudo-terminal linked at PATH,
# prints what the game writes to it and sends the game each line typed here.
set -euo pipefail
if [ $# -ne 1 ]; then
    echo "usage: $0 PATH" >&2
    exit 2
fi
exec socat "pty,raw,echo=0,link=$1" -
