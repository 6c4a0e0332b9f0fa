#!/usr/bin/env bash
# Builds and runs every test on a clean checkout: installs what is missing, starts PostgreSQL and
# the example site (the screen tests drive it over HTTP), then runs the xunit tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
bash example/start.sh
dotnet test tests -nologo -v q | tee run/test.log
# The plain closing line: N passed, N failed.
sed -nE 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 passed, \1 failed/p' run/test.log
