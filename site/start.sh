#!/usr/bin/env bash
# Starts the example site on http://127.0.0.1:8090/ : starts MariaDB and loads the modules' schemas,
# builds the solution, lays out site/bin, and runs nginx in front of fastcgi-mono-server4.
# Stop it with: bash site/stop.sh (MariaDB keeps running).
set -euo pipefail
site="$(cd "$(dirname "$0")" && pwd)"
root="$(dirname "$site")"
run="${BELMERIX_RUN:-/tmp/belmerix-site}"
port="${BELMERIX_PORT:-8090}"

# The modules' database: MariaDB, with each module's tables and procedures.
service mariadb start >/dev/null
mysql -e "CREATE DATABASE IF NOT EXISTS belmerix CHARACTER SET utf8mb4;
  CREATE USER IF NOT EXISTS 'belmerix'@'localhost' IDENTIFIED BY 'belmerix';
  GRANT ALL ON belmerix.* TO 'belmerix'@'localhost';"
mysql belmerix < "$root/stubs/DotNetNuke/DotNetNuke.sql"
mysql belmerix < "$root/001_belmerixDataForm/belmerix.Data.Form.sql"
mysql belmerix < "$root/002_belmerixDataList/belmerix.Data.List.sql"
mysql belmerix < "$root/003_belmerixDataView/belmerix.Data.View.sql"

dotnet build "$root/Belmerix.slnx" -v q -nologo >/dev/null
# Mail from the modules goes to this folder (site/web.config).
mkdir -p "$site/bin" "$run" /tmp/belmerix-site/mail
cp "$root"/006_combelmerixSeeSearchWords/bin/Debug/net48/{SeeSearchWords,Find}.* "$site/bin/"
# Each module's assembly in bin/, and its views and style under DesktopModules/<module>/, where the
# host page loads them.
for part in 001_belmerixDataForm:Form 002_belmerixDataList:List 003_belmerixDataView:View; do
  cp "$root/${part%%:*}"/bin/Debug/net48/*.dll "$site/bin/"
  mkdir -p "$site/DesktopModules/belmerix.Data.${part##*:}"
  cp "$root/${part%%:*}"/*.ascx "$root/${part%%:*}"/*.css "$site/DesktopModules/belmerix.Data.${part##*:}/" 2>/dev/null || true
done

bash "$site/stop.sh" >/dev/null 2>&1 || true
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9090 \
  /logfile="$run/fastcgi.log" /loglevels=Standard >"$run/fastcgi.out" 2>&1 &
echo $! > "$run/fastcgi.pid"

cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
  access_log $run/nginx-access.log;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi;
  scgi_temp_path $run/scgi;
  server {
    listen 127.0.0.1:$port;
    root $site;
    index index.html;
    rewrite ^/tabid/([0-9]+)/Default\.aspx$ /Default.aspx?tabid=\$1 last;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_index index.html;
      fastcgi_pass 127.0.0.1:9090;
    }
  }
}
CONF
nginx -c "$run/nginx.conf"

# The first request compiles the site; wait for it.
for i in $(seq 1 60); do
  if curl -fs "http://127.0.0.1:$port/index.html" >/dev/null; then
    echo "The example site is at http://127.0.0.1:$port/"
    exit 0
  fi
  sleep 1
done
echo "The example site did not start; see $run" >&2
exit 1
