#!/bin/bash
# Starts the stand-ins of the outside services (card service, IOTM service, weather API, device
# socket service, devices) that exist in stubs/, in the background, with pid files in $RUN/pids.
set -e
source "$(dirname "${BASH_SOURCE[0]}")/../scripts/env.sh"
mkdir -p "$STUB_LOG_DIR" "$RUN/pids"
cd "$ROOT"
declare -A PORT=([card_service]=$CARD_SERVICE_PORT [iotm_service]=$IOTM_PORT
                 [weather_api]=$WEATHER_PROXY_PORT [device_socket_service]=$DEVICE_SOCKET_PORT [devices]=)
for name in card_service iotm_service weather_api device_socket_service devices; do
    [ -f "stubs/$name.py" ] || continue
    pidfile="$RUN/pids/$name.pid"
    if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then continue; fi
    nohup python3 "stubs/$name.py" >"$STUB_LOG_DIR/$name.out" 2>&1 &
    echo $! >"$pidfile"
done
for name in "${!PORT[@]}"; do
    port=${PORT[$name]}
    [ -n "$port" ] && [ -f "stubs/$name.py" ] || continue
    for _ in $(seq 100); do
        ss -ltnH "sport = :$port" | grep -q . && break
        sleep 0.1
    done
    ss -ltnH "sport = :$port" | grep -q . || { echo "stubs/$name.py is not listening on $port (see $STUB_LOG_DIR/$name.out)" >&2; exit 1; }
done
exit 0
