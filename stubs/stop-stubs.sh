#!/bin/bash
# Stops the stand-ins that stubs/start-stubs.sh started, by their pid files.
source "$(dirname "${BASH_SOURCE[0]}")/../scripts/env.sh"
for name in card_service iotm_service weather_api device_socket_service devices; do
    pidfile="$RUN/pids/$name.pid"
    [ -f "$pidfile" ] || continue
    kill "$(cat "$pidfile")" 2>/dev/null || true
    rm -f "$pidfile"
done
exit 0
