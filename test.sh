#!/bin/sh
# Builds and starts the service, puts the tests' rows (tests/data.sql) into the table in place of
# what it held, runs the tests, then stops what it started.
set -e
cd "$(dirname "$0")"
pg_isready -q -h 127.0.0.1 && postgresWasUp=1 || postgresWasUp=
trap './stop.sh; [ -n "$postgresWasUp" ] || service postgresql stop' EXIT
./start.sh
PGPASSWORD=employeedirectory psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U employeedirectory -f tests/data.sql
dotnet test tests
