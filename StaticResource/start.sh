#!/usr/bin/env bash
# Runs the site (this folder, built into bin/ by dotnet build) on http://127.0.0.1:PORT (default 8080)
# under fastcgi-mono-server4 behind nginx, both on loopback; both stop when this script ends.
cd "$(dirname "$0")"
PORT=${1:-8080}
RUN=$(mktemp -d)
sed "s|@RUN@|$RUN|g; s|@PORT@|$PORT|; s|@FCGI@|$((PORT + 1))|; s|@ROOT@|$PWD|" nginx.conf > "$RUN/nginx.conf"
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$RUN"' EXIT
fastcgi-mono-server4 /applications=/:"$PWD" /socket=tcp:127.0.0.1:$((PORT + 1)) &
nginx -c "$RUN/nginx.conf" -g 'daemon off;' &
wait
