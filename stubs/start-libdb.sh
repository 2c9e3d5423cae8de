#!/usr/bin/env bash
# Starts the libdb stand-in: a PostgreSQL server on 127.0.0.1:5432 with the database libdb
# (user libdb, password libdb) made from libdb.sql. Run again, it leaves a running libdb as it is.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
data=/var/lib/postgresql/libdb
as_postgres() { runuser -u postgres -- "$@"; }    # initdb refuses root

if [ ! -s "$data/PG_VERSION" ]; then
    install -d -o postgres -g postgres "$data"
    as_postgres "$bin/initdb" -D "$data" -U postgres --auth-local=trust --auth-host=scram-sha-256 >/dev/null
fi
if ! "$bin/pg_isready" -q -h /tmp -p 5432; then
    rm -f "$data/postmaster.pid" /tmp/.s.PGSQL.5432.lock    # left behind by a server that was killed
    as_postgres "$bin/pg_ctl" -D "$data" -l "$data/server.log" -w -o "-c listen_addresses=127.0.0.1 -p 5432 -k /tmp" start >/dev/null
fi

psql() { as_postgres "$bin/psql" -h /tmp -p 5432 -U postgres -v ON_ERROR_STOP=1 -qAt "$@"; }
if [ -z "$(psql -c "Select 1 From pg_database Where datname = 'libdb'")" ]; then
    psql -c "Create Role libdb Login Password 'libdb'"
    psql -c "Create Database libdb Owner libdb"
    psql -d libdb -c "Set Role libdb" -f - < "$here/libdb.sql"
fi
echo "libdb is running on 127.0.0.1:5432"
