# Shared settings of the project's scripts: ports, folders and the environment of every part.
# Sourced by scripts/*.sh and stubs/start-stubs.sh; nothing here starts anything.
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN="$ROOT/.run"                      # runtime state: database files, logs, pid files (ignored by git)
SITE="$ROOT/IxriRa.CMS.Web/src"     # the web site's root
SITE_URL="http://127.0.0.1:8080/"
FASTCGI_PORT=9000
DB_PORT=3307
DB_SOCKET="$RUN/mysql/mysqld.sock"
DB_NAME=cms
DB_USER=cms
DB_PASSWORD=cms
CARD_SERVICE_PORT=9101                # Web.config CardServicePort
IOTM_PORT=9102                        # Web.config IOTMPortPortNo
DEVICE_SOCKET_PORT=9998               # CmdInit.WS_Port
WEATHER_PROXY_PORT=8091               # the site's http_proxy
STUB_LOG_DIR="$RUN/stubs"
export ROOT RUN SITE SITE_URL FASTCGI_PORT DB_PORT DB_SOCKET DB_NAME DB_USER DB_PASSWORD \
       CARD_SERVICE_PORT IOTM_PORT DEVICE_SOCKET_PORT WEATHER_PROXY_PORT STUB_LOG_DIR
export MONO_IOMAP=all
# Mono finds stubs/libkernel32.so (IniFile's DllImport "kernel32") through the library path.
export LD_LIBRARY_PATH="$ROOT/stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
