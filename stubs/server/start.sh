#!/bin/bash
# Stand-in for the Connection server's database: the real server can't be had, so a local
# PostgreSQL cluster plays it (database unitydirdb with schemas unitymbxdb1 and unityrptdb).
# Usage: start.sh        start (first use: initdb), create the login and load schema.sql + seed.sql
#        start.sh stop   stop the cluster
# Safe to run again: a running server is left running. The seed is (re)loaded when this run
# started the server (so the now()-relative ages in seed.sql stay true) or when the SQL changed.
set -euo pipefail

PGBIN=/usr/lib/postgresql/15/bin
DATA=${UDD_PGDATA:-/var/tmp/udd-standin-pg}
PORT=20532
HERE=$(cd "$(dirname "$0")" && pwd)

as_pg()
{
    if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi
}

if [ "${1:-}" = stop ]; then
    [ -f "$DATA/postmaster.pid" ] && as_pg "$PGBIN/pg_ctl" -D "$DATA" -m fast -w stop
    exit 0
fi

started=0
if ! "$PGBIN/pg_isready" -q -h 127.0.0.1 -p $PORT; then
    if [ ! -f "$DATA/PG_VERSION" ]; then
        mkdir -p "$DATA"
        [ "$(id -u)" = 0 ] && chown postgres:postgres "$DATA"
        chmod 700 "$DATA"
        as_pg "$PGBIN/initdb" -D "$DATA" -U postgres -E UTF8 --locale=C.UTF-8 \
            --auth-local=trust --auth-host=scram-sha-256 >/dev/null
        cat >>"$DATA/postgresql.conf" <<EOF
listen_addresses = '127.0.0.1'
port = $PORT
unix_socket_directories = '$DATA'
timezone = 'UTC'
log_timezone = 'UTC'
EOF
    fi
    as_pg "$PGBIN/pg_ctl" -D "$DATA" -l "$DATA/server.log" -w -t 60 start >/dev/null
    started=1
fi

psql_pg()
{
    PGOPTIONS='-c client_min_messages=warning' as_pg "$PGBIN/psql" -X -q -v ON_ERROR_STOP=1 -h "$DATA" -p $PORT -U postgres "$@"
}

sum=$(cat "$HERE/schema.sql" "$HERE/seed.sql" | md5sum | cut -c1-32)
loaded=$(psql_pg -d postgres -tAc \
    "SELECT shobj_description(oid, 'pg_database') FROM pg_database WHERE datname = 'unitydirdb'")
if [ $started = 1 ] || [ "$loaded" != "seed $sum" ]; then
    psql_pg -d postgres <<EOF
DO \$\$ BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'cxnadmin') THEN
        CREATE ROLE cxnadmin LOGIN PASSWORD 'cxnadmin';
    END IF;
END \$\$;
DROP DATABASE IF EXISTS unitydirdb WITH (FORCE);
CREATE DATABASE unitydirdb OWNER cxnadmin;
EOF
    cat "$HERE/schema.sql" "$HERE/seed.sql" | psql_pg -d unitydirdb -c "SET ROLE cxnadmin" -f -
    psql_pg -d postgres -c "COMMENT ON DATABASE unitydirdb IS 'seed $sum'"
    echo "stand-in server: seed loaded"
fi
echo "stand-in server running on 127.0.0.1:$PORT (data $DATA)"
