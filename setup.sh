#!/usr/bin/env bash
# Installs what the module needs to build, test and run (Mono, the FastCGI server, nginx,
# PostgreSQL), starts PostgreSQL and loads the host's tables and the module's schema.
set -euo pipefail
cd "$(dirname "$0")"
need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v fastcgi-mono-server4 >/dev/null || need+=(mono-fastcgi-server4)
command -v nginx >/dev/null || need+=(nginx)
command -v curl >/dev/null || need+=(curl)
command -v pg_lsclusters >/dev/null && [ -n "$(pg_lsclusters -h)" ] || need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
read -r pgversion pgcluster _ < <(pg_lsclusters -h | head -n 1)
# A socket lock left by a postmaster that was killed, and whose PID still answers, stops a new
# one from starting: the lock is dropped and the start tried again.
pg_ctlcluster "$pgversion" "$pgcluster" start >/dev/null 2>&1 || pg_isready -q -h 127.0.0.1 || {
    rm -f /var/run/postgresql/.s.PGSQL.*.lock
    pg_ctlcluster "$pgversion" "$pgcluster" start
}
for _ in $(seq 1 60); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
pg_isready -h 127.0.0.1 >/dev/null
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname = 'form'\"" | grep -q 1 ||
    su postgres -c "psql -q -c \"CREATE ROLE form LOGIN PASSWORD 'form'\" -c 'CREATE DATABASE form OWNER form'"
PGPASSWORD=form PGOPTIONS="-c client_min_messages=warning" psql -q -h 127.0.0.1 -U form -d form -v ON_ERROR_STOP=1 -f stubs/host.sql -f src/Schema.sql
