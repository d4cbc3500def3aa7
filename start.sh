#!/bin/sh
# Starts PostgreSQL when it is down, creates the database when it is missing, builds the service
# and serves it at http://127.0.0.1:8080/EmployeeDirectory.asmx. The host's output goes to run/host.log.
set -e
cd "$(dirname "$0")"
root=$(pwd)
pg_isready -q -h 127.0.0.1 || service postgresql start
until pg_isready -q -h 127.0.0.1; do sleep 1; done
if [ -z "$(su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'employeedirectory'\"")" ]; then
    su postgres -c "psql -c \"CREATE ROLE employeedirectory LOGIN PASSWORD 'employeedirectory'\""
fi
if [ -z "$(su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'employeedirectory'\"")" ]; then
    su postgres -c "createdb -O employeedirectory employeedirectory"
    PGPASSWORD=employeedirectory psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U employeedirectory -f db/schema.sql
fi
dotnet build -nologo -v q src/EmployeeDirectory.csproj
./stop.sh
mkdir -p run
nohup fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9080 > run/host.log 2>&1 &
echo $! > run/host.pid
nginx -p "$root/" -c conf/nginx.conf
# The first request compiles the application.
for i in $(seq 60); do
    curl -sf -o /dev/null "http://127.0.0.1:8080/EmployeeDirectory.asmx?WSDL" && exit 0
    sleep 1
done
echo "the service did not answer; see run/host.log" >&2
exit 1
