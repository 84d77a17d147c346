#!/usr/bin/env bash
# Builds SharePint and serves it on http://127.0.0.1:${PORT:-8080}: Mono's FastCGI server runs the
# site and an nginx configured in a temporary folder passes requests to it. The stand-in server for
# the outside services (stubs/Server/standin.py, on 127.0.0.1:${STANDIN_PORT:-18900}, state in
# ${STANDIN_DIR:-src/App_Data/standin}) is the site's HTTP proxy (see the README). Runs in the foreground; Ctrl-C
# (or the end of this script) stops everything it started.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-$((PORT + 1000))}
STANDIN_PORT=${STANDIN_PORT:-18900}
STANDIN_DIR=${STANDIN_DIR:-$root/src/App_Data/standin}
export MONO_IOMAP=all

if [ "${SKIP_BUILD:-}" != 1 ]; then
  dotnet build "$root/src/SharePint.csproj" -nologo -v q
fi
# Folders the code writes into but never makes: uploads (Upload/files: the Manager printer and
# document imports save their upload there only when it exists; Upload/down: the KuaiYin page counts
# save the PDFs they make there), the document import's error copies, the school list published for
# the mini-programs (Json/school.json).
mkdir -p "$root/src/App_Data" "$root/src/Upload/images" "$root/src/Upload/files" "$root/src/Upload/down" "$root/src/Upload/error" "$root/src/Json"
# Do/UploadFile turns text into PDF with ~/Assets/fonts/MicrosoftYaHei.ttf, a font the sources do not
# hold: a CJK TrueType font of this machine (Debian's fonts-droid-fallback) stands in for it.
font=$root/src/Assets/fonts/MicrosoftYaHei.ttf
[ -e "$font" ] || { mkdir -p "$(dirname "$font")"; ln -sf /usr/share/fonts/truetype/droid/DroidSansFallbackFull.ttf "$font"; }
# The SQLite database, made from schema.sql when it is missing (the tests delete it for a fresh one).
db="$root/src/App_Data/SharePint.db"
if [ ! -f "$db" ]; then
  rm -f "$db.new"
  python3 -c 'import sqlite3, sys; c = sqlite3.connect(sys.argv[1]); c.executescript(open(sys.argv[2], encoding="utf-8").read()); c.close()' \
    "$db.new" "$root/src/App_Data/schema.sql"
  mv "$db.new" "$db"
fi
# The settings that name this site's own address, for the port it is served on (Web.config's
# appSettings read this file over their defaults for port 8080).
site="http://127.0.0.1:$PORT"
cat > "$root/src/App_Data/Local.config" <<CONF
<appSettings>
  <add key="Domain" value="$site" />
  <add key="SharePintUrl" value="$site" />
  <add key="wxNotifyUrl" value="$site/Pay/NotifyUrl" />
  <add key="wxKuaiYinNotifyUrl" value="$site/Pay/KuaiYinNotifyUrl" />
  <add key="kyPrintTaskNotifyUrl" value="$site/KuaiYin/PrintTaskNotifyUrl" />
  <add key="kyTransferFileNotifyUrl" value="$site/KuaiYin/TransferFileNotifyUrl" />
  <add key="kyScanNotifyUrl" value="$site/KuaiYin/ScanNotifyUrl" />
</appSettings>
CONF

run=$(mktemp -d)
# nginx started as root runs its workers as nobody: they must reach the body temp folders inside.
chmod 711 "$run"
pids=()
cleanup() {
  for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done
  wait 2>/dev/null || true
  rm -rf "$run"
}
trap cleanup EXIT
trap 'exit 130' INT TERM

# TLS for the https hosts the code calls: a local CA, made once and added to Mono's user trust
# store, signs one certificate naming them all.
tls=$root/src/App_Data/standin/tls
hosts="p.oyewifi.com print-api.example wechatprint.api.example qqprint.api.example"
mkdir -p "$tls"
if [ ! -f "$tls/ca.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=SharePint stand-in CA $(date +%s)" \
    -keyout "$tls/ca.key" -out "$tls/ca.pem" 2>/dev/null
  rm -f "$tls/hosts"
fi
if [ ! -f "$HOME/.config/.mono/new-certs/Trust/$(openssl x509 -noout -hash -in "$tls/ca.pem").0" ]; then
  cert-sync --quiet --user "$tls/ca.pem"
fi
if [ "$(cat "$tls/hosts" 2>/dev/null)" != "$hosts" ]; then
  echo "subjectAltName=DNS:${hosts// /,DNS:}" > "$tls/ext"
  openssl req -newkey rsa:2048 -nodes -subj "/CN=SharePint stand-in" -keyout "$tls/site.key" -out "$tls/site.csr" 2>/dev/null
  openssl x509 -req -in "$tls/site.csr" -CA "$tls/ca.pem" -CAkey "$tls/ca.key" -CAcreateserial -days 825 \
    -extfile "$tls/ext" -out "$tls/site.pem" 2>/dev/null
  echo "$hosts" > "$tls/hosts"
fi
python3 "$root/stubs/Server/standin.py" --port "$STANDIN_PORT" --state "$STANDIN_DIR" --site "$root/src" \
  --cert "$tls/site.pem" --key "$tls/site.key" > "$run/standin.log" 2>&1 &
pids+=($!)
for i in $(seq 100); do (exec 3<>"/dev/tcp/127.0.0.1/$STANDIN_PORT") 2>/dev/null && break; sleep 0.1; done

# Mono reads http_proxy for Web.config's defaultProxy (usesystemdefault): outside calls go to the
# stand-in server, local ones bypass it.
http_proxy=http://127.0.0.1:$STANDIN_PORT fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:$FCGI_PORT \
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
