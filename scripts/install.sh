#!/usr/bin/env bash
# Installs what the program needs and builds it: Debian packages (when missing), the zh_TW.BIG5 locale,
# Ext JS and chart.js from npm into the site's lib/, the kernel32 stand-in library, then the .NET build.
set -euo pipefail
source "$(dirname "${BASH_SOURCE[0]}")/env.sh"
cd "$ROOT"

packages="mono-complete mono-fastcgi-server4 nginx-light mariadb-server locales python3 gcc"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q --no-install-recommends $missing
fi

# The product's host is a Traditional-Chinese Windows: Encoding.Default is Big5 there.
locale -a 2>/dev/null | grep -qi '^zh_TW\.big5$' || localedef -i zh_TW -f BIG5 zh_TW.BIG5

[ -f "$SITE/lib/node_modules/extjs-gpl/build/ext-all.js" ] && [ -f "$SITE/lib/node_modules/chart.js/dist/chart.umd.js" ] ||
    npm install --prefix "$SITE/lib" --no-save --no-audit --no-fund extjs-gpl@6.2.0 chart.js@4.4.3

gcc -shared -fPIC -O2 -o stubs/libkernel32.so stubs/kernel32.c

dotnet build IxriRa.CMS.slnx -nologo -v q
