#!/usr/bin/env bash
# Stops the example site that start.sh started.
run="${BELMERIX_RUN:-/tmp/belmerix-site}"
[ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null
if [ -f "$run/fastcgi.pid" ]; then
  pid="$(cat "$run/fastcgi.pid")"
  kill "$pid" 2>/dev/null
  # Wait until it is gone, so that a new start finds its port free.
  for i in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
fi
rm -f "$run/nginx.pid" "$run/fastcgi.pid"
exit 0
