#!/usr/bin/env bash
# Builds everything, starts memcached (127.0.0.1:11211) and the site (127.0.0.1:8080), runs every
# test, and stops both.
cd "$(dirname "$0")"
dotnet build Sellarel.slnx || exit 1
memcached -u root -l 127.0.0.1 -p 11211 &
bash StaticResource/start.sh 8080 &
trap 'kill $(jobs -p)' EXIT
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8080/Default.aspx && break; sleep 1; done
dotnet test tests/Framework.Sellarel.Tests --no-build
