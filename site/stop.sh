#!/usr/bin/env bash
# Stops the example site that start.sh started.
run="${BELMERIX_RUN:-/tmp/belmerix-site}"
[ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null
[ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null
rm -f "$run/nginx.pid" "$run/fastcgi.pid"
exit 0
