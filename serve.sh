#!/bin/bash
# Starts or stops the example site with its stand-ins:
#   ./serve.sh start [port]   builds (unless SKIP_BUILD is set), then starts the layout-server stand-in (127.0.0.1:18383),
#                             fastcgi-mono-server4 (unix socket .run/fcgi.sock) and nginx (127.0.0.1:port, 8080)
#   ./serve.sh stop
# Logs and pids go to .run/ (the layout-server stand-in logs each call to .run/indesignserver.log).
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)
D=$ROOT/.run
mkdir -p "$D/tmp"
stop() {
  for f in fcgi.pid nginx.pid0 indesignserver.pid; do
    if [ -f "$D/$f" ]; then
      pid=$(cat "$D/$f"); kill "$pid" 2>/dev/null || true
      for i in $(seq 1 30); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
      kill -9 "$pid" 2>/dev/null || true
      rm -f "$D/$f"
    fi
  done
}

case "$1" in
start)
  PORT=${2:-8080}
  stop
  if curl -s -o /dev/null "http://127.0.0.1:$PORT/"; then echo "port $PORT is in use"; exit 1; fi
  [ -n "$SKIP_BUILD" ] || dotnet build "$ROOT/BackEnd.sln" -v quiet -nologo > "$D/build.log" || { cat "$D/build.log"; exit 1; }
  sed -e "s|@ROOT@|$ROOT/site|g" -e "s|@PORT@|$PORT|g" -e "s|@D@|$D|g" > "$D/nginx.conf" <<'CONF'
worker_processes 1;
pid @D@/nginx.pid;
error_log @D@/nginx-error.log;
daemon off;
events { worker_connections 64; }
http {
  access_log @D@/nginx-access.log;
  client_body_temp_path @D@/tmp;
  client_max_body_size 100m;
  server {
    listen 127.0.0.1:@PORT@;
    root @ROOT@;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass unix:@D@/fcgi.sock;
    }
  }
}
CONF
  nohup mono "$ROOT/stubs/InDesignServer/bin/Debug/net48/InDesignServer.exe" 18383 "$D/indesignserver.log" > "$D/indesignserver.out" 2>&1 & echo $! > "$D/indesignserver.pid"
  # the site's content lives in memory: files of an earlier run belong to no content
  rm -rf "$D/fcgi.sock" "$ROOT/site/App_Data" "$ROOT/site/ProcessedPrint"
  cd "$ROOT/site"
  MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$ROOT/site" /socket=unix:"$D/fcgi.sock" /printlog=true > "$D/fcgi.log" 2>&1 &
  echo $! > "$D/fcgi.pid"
  cd "$ROOT"
  for i in $(seq 1 100); do [ -S "$D/fcgi.sock" ] && break; sleep 0.1; done
  chmod 666 "$D/fcgi.sock"
  nohup nginx -c "$D/nginx.conf" > "$D/nginx.out" 2>&1 & echo $! > "$D/nginx.pid0"
  for i in $(seq 1 150); do
    code=$(curl -s -o /dev/null -w "%{http_code}" "http://127.0.0.1:$PORT/site/login" || true)
    [ "$code" != "000" ] && [ "$code" != "502" ] && break
    sleep 1
  done
  echo "site: http://127.0.0.1:$PORT/site/admin (status $code)" ;;
stop)
  stop ;;
*)
  echo "usage: $0 start [port] | stop"; exit 2 ;;
esac
