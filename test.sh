#!/usr/bin/env bash
# Builds and runs every test on a clean checkout: installs what is missing, starts PostgreSQL and
# the example site (the screen tests drive it over HTTP), then runs the xunit tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
bash example/start.sh
dotnet test tests -nologo -v q
