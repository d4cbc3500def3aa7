#!/bin/sh
# Stops what start.sh started: nginx and the ASP.NET host.
cd "$(dirname "$0")"
[ -f run/nginx.pid ] && nginx -p "$(pwd)/" -c conf/nginx.conf -s stop
if [ -f run/host.pid ]; then
    kill "$(cat run/host.pid)" 2>/dev/null
    rm run/host.pid
fi
exit 0
