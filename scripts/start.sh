#!/usr/bin/env bash
# Starts the program: MariaDB with the schema, the stand-ins (stubs/), and the site
# (nginx in front of fastcgi-mono-server4) at $SITE_URL. Build first with scripts/install.sh.
set -euo pipefail
source "$(dirname "${BASH_SOURCE[0]}")/env.sh"
cd "$ROOT"
mkdir -p "$RUN/mysql" "$RUN/nginx" "$RUN/pids"

# --- MariaDB: its own data folder and socket; lower_case_table_names=1 as on the product's Windows host
if [ ! -d "$RUN/mysql/data" ]; then
    mariadb-install-db --no-defaults --user=root --datadir="$RUN/mysql/data" --lower-case-table-names=1 \
        --auth-root-authentication-method=normal >"$RUN/mysql/install.log" 2>&1
fi
if ! mariadb-admin --no-defaults --socket="$DB_SOCKET" -uroot ping >/dev/null 2>&1; then
    nohup mariadbd --no-defaults --user=root --datadir="$RUN/mysql/data" --socket="$DB_SOCKET" \
        --port="$DB_PORT" --bind-address=127.0.0.1 --pid-file="$RUN/mysql/mysqld.pid" \
        --log-error="$RUN/mysql/error.log" --lower-case-table-names=1 --secure-file-priv= \
        --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci >/dev/null 2>&1 &
    for _ in $(seq 60); do mariadb-admin --no-defaults --socket="$DB_SOCKET" -uroot ping >/dev/null 2>&1 && break; sleep 0.5; done
fi
mariadb --no-defaults --socket="$DB_SOCKET" -uroot <<SQL
CREATE DATABASE IF NOT EXISTS $DB_NAME CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL ON $DB_NAME.* TO '$DB_USER'@'localhost', '$DB_USER'@'127.0.0.1';
GRANT FILE ON *.* TO '$DB_USER'@'localhost', '$DB_USER'@'127.0.0.1';
SQL
for schema in "$SITE"/App_Data/schema*.sql; do
    mariadb --no-defaults --socket="$DB_SOCKET" -uroot "$DB_NAME" <"$schema"
done

# --- the stand-ins of the outside services
bash stubs/start-stubs.sh

# --- the site: fastcgi-mono-server4 behind nginx
if ! [ -f "$RUN/pids/fastcgi.pid" ] || ! kill -0 "$(cat "$RUN/pids/fastcgi.pid")" 2>/dev/null; then
    rm -rf /tmp/*-temp-aspnet-*   # pages compiled by an earlier run
    # The device upload "test" writes C:\cms_file.txt: with MONO_IOMAP a relative C:/ folder in the host's
    # working folder stands in for the Windows drive.
    mkdir -p "$RUN/host/C:"
    cd "$RUN/host"
    http_proxy="http://127.0.0.1:$WEATHER_PROXY_PORT" nohup fastcgi-mono-server4 --applications="/:$SITE" \
        --socket="tcp:127.0.0.1:$FASTCGI_PORT" --logfile="$RUN/fastcgi.log" >"$RUN/fastcgi.out" 2>&1 &
    echo $! >"$RUN/pids/fastcgi.pid"
    cd "$ROOT"
fi
cat >"$RUN/nginx/nginx.conf" <<CONF
pid $RUN/nginx/nginx.pid;
error_log $RUN/nginx/error.log;
events {}
http {
    include /etc/nginx/mime.types;
    access_log $RUN/nginx/access.log;
    client_body_temp_path $RUN/nginx/body;
    fastcgi_temp_path $RUN/nginx/fastcgi;
    client_max_body_size 50m;
    server {
        listen 127.0.0.1:8080;
        root $SITE;
        location = / { return 302 /Login.aspx; }
        location /lib/ { }
        location / {
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_read_timeout 300s;
        }
    }
}
CONF
[ -f "$RUN/nginx/nginx.pid" ] && kill -0 "$(cat "$RUN/nginx/nginx.pid")" 2>/dev/null || nginx -c "$RUN/nginx/nginx.conf"

# The first request starts the application (Global: SystemInit seeds the database).
for _ in $(seq 120); do
    [ "$(curl -s -m 120 -o /dev/null -w '%{http_code}' "${SITE_URL}Login.aspx")" = 200 ] && break
    sleep 1
done
[ "$(curl -s -o /dev/null -w '%{http_code}' "${SITE_URL}Login.aspx")" = 200 ] || { echo "the site did not start: see $RUN/fastcgi.log" >&2; exit 1; }
echo "The site runs at $SITE_URL - sign in as sysadm with the password sysadm."
