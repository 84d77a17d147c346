#!/usr/bin/env bash
# Builds SharePint and serves it on http://127.0.0.1:${PORT:-8080}: Mono's FastCGI server runs the
# site and an nginx configured in a temporary folder passes requests to it. Runs in the foreground;
# Ctrl-C (or the end of this script) stops everything it started.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-$((PORT + 1000))}
export MONO_IOMAP=all

if [ "${SKIP_BUILD:-}" != 1 ]; then
  dotnet build "$root/src/SharePint.csproj" -nologo -v q
fi
mkdir -p "$root/src/App_Data" "$root/src/Upload"
# The SQLite database, made from schema.sql when it is missing (the tests delete it for a fresh one).
db="$root/src/App_Data/SharePint.db"
if [ ! -f "$db" ]; then
  rm -f "$db.new"
  python3 -c 'import sqlite3, sys; c = sqlite3.connect(sys.argv[1]); c.executescript(open(sys.argv[2], encoding="utf-8").read()); c.close()' \
    "$db.new" "$root/src/App_Data/schema.sql"
  mv "$db.new" "$db"
fi

run=$(mktemp -d)
pids=()
cleanup() {
  for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done
  wait 2>/dev/null || true
  rm -rf "$run"
}
trap cleanup EXIT
trap 'exit 130' INT TERM

fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:$FCGI_PORT \
  /printlog=False /loglevels=Standard > "$run/fastcgi.log" 2>&1 &
pids+=($!)

cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events { worker_connections 256; }
http {
  access_log off;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi_temp;
  proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi;
  scgi_temp_path $run/scgi;
  client_max_body_size 100m;
  server {
    listen 127.0.0.1:$PORT;
    root $root/src;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_read_timeout 300;
    }
  }
}
CONF
nginx -c "$run/nginx.conf" -p "$run" &
pids+=($!)
echo "SharePint: http://127.0.0.1:$PORT/"
wait -n
