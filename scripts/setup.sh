#!/usr/bin/env bash
# Installs what the project needs (Mono, PostgreSQL, fonts), starts PostgreSQL and creates the
# role, the database and the test database. Safe to run again. Run as root.
set -euo pipefail
packages="mono-complete mono-4.0-service postgresql fonts-dejavu-core"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
if ! pg_lsclusters -h | grep -q online; then
    # A lock file left by a server that no longer runs stops the start.
    pgrep -x postgres >/dev/null || rm -f /var/run/postgresql/.s.PGSQL.5432*
    pg_ctlcluster 15 main start
fi
sql() { su postgres -c "psql -qtAc \"$1\""; }
[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname='garrivo'")" = 1 ] || sql "CREATE ROLE garrivo LOGIN CREATEDB PASSWORD 'garrivo'"
for db in garrivo garrivo_test; do
    [ "$(sql "SELECT 1 FROM pg_database WHERE datname='$db'")" = 1 ] || sql "CREATE DATABASE $db OWNER garrivo"
done
mkdir -p /var/tmp/garrivo-mail /var/tmp/garrivo-eventlog
