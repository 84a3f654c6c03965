#!/usr/bin/env bash
# Installs and builds, starts the program on a fresh database, runs every test, stops what it started
# and exits with the tests' result.
set -uo pipefail
source "$(dirname "${BASH_SOURCE[0]}")/env.sh"
cd "$ROOT"
bash scripts/install.sh || exit 1
bash scripts/stop.sh
rm -rf "$RUN"
trap 'bash scripts/stop.sh' EXIT
bash scripts/start.sh || { tail -50 "$RUN/fastcgi.log" "$RUN/mysql/error.log" 2>/dev/null; exit 1; }
# The tests run as the product's host would: Encoding.Default is Big5 (the Cmd library relies on it).
LANG=zh_TW.BIG5 mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
    tests/IxriRa.CMS.Tests/bin/Debug/net48/IxriRa.CMS.Tests.dll -noshadow
