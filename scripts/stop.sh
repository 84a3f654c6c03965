#!/usr/bin/env bash
# Stops what scripts/start.sh started.
source "$(dirname "${BASH_SOURCE[0]}")/env.sh"
[ -f "$RUN/nginx/nginx.pid" ] && kill "$(cat "$RUN/nginx/nginx.pid")" 2>/dev/null
[ -f "$RUN/pids/fastcgi.pid" ] && kill "$(cat "$RUN/pids/fastcgi.pid")" 2>/dev/null && rm -f "$RUN/pids/fastcgi.pid"
bash "$ROOT/stubs/stop-stubs.sh" 2>/dev/null
mariadb-admin --no-defaults --socket="$DB_SOCKET" -uroot shutdown 2>/dev/null
exit 0
