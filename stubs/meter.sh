#!/usr/bin/env bash
# Device stand-in: plays the flow meter on the pseudo-terminal ./COM<port> in the current
# directory, until it is stopped.
# Usage: stubs/meter.sh <port> <stored-data file>
set -e
here=$(cd "$(dirname "$0")" && pwd)
data=$(realpath "$2")
dotnet build "$here/Meter" -c Release -o "$here/Meter/bin/out" -v q -nologo >&2
while true; do
    socat PTY,link=COM$1,raw,echo=0 EXEC:"dotnet $here/Meter/bin/out/Meter.dll $data" &
    # A pty keeps the settings the driver gave it, and opening it again with the same settings
    # fails, so they are changed back once the driver has opened and closed it (socat and the
    # meter hold it too); replies sent to the closed port are dropped, as on a serial line.
    used=""
    while kill -0 $! 2>/dev/null; do
        sleep 0.3
        pts=$(readlink COM$1) || continue
        holders=$(find /proc/[0-9]*/fd -lname "$pts" 2>/dev/null | wc -l)
        if [ "$holders" -gt 2 ]; then used=1; elif [ -n "$used" ]; then stty -F COM$1 38400; timeout 0.3 cat COM$1 >/dev/null || true; used=""; fi
    done
    wait $! || true
done
