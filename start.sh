#!/usr/bin/env bash
# Builds the site, lays out the web root with its bin/ in a run folder (the checkout stays untouched),
# starts the SQL Server stand-in (stubs/SqlServer) and the site on Mono's System.Web, prints the address and
# serves until stopped. Debian's xsp4 (4.2) does not start on Mono 6.8 (it needs Mono.Security's removed TLS
# types), so Mono's FastCGI server from the same xsp package runs the site, behind nginx on loopback.
# MONO_MANAGED_WATCHER: Mono restarts the site the moment Web.Config changes and aborts the request that wrote
# it; its polling watcher (750 ms) lets the installer's last step finish removing Installer/, as IIS would.
# Settings: RUN_DIR (default ./run), WEB_PORT (default 8080), SQL_PORT (default 1433), SKIP_BUILD=1 (use the
# last build), BUILD_ONLY=1 (build and stop).
set -e
cd "$(dirname "$0")"
RUN_DIR=$(mkdir -p "${RUN_DIR:-run}" && cd "${RUN_DIR:-run}" && pwd)
WEB_PORT=${WEB_PORT:-8080}
SQL_PORT=${SQL_PORT:-1433}
if [ -z "$SKIP_BUILD" ]; then
  npm install --no-audit --no-fund --silent
  dotnet build Velvara.WebService -c Release -v q -nologo
  dotnet build stubs/SqlServer -c Release -v q -nologo
fi
[ -z "$BUILD_ONLY" ] || exit 0
rm -rf "$RUN_DIR/web" "$RUN_DIR/data"
mkdir -p "$RUN_DIR/data"
cp -r Velvara.WebService/WebRoot "$RUN_DIR/web"
cp -r Velvara.WebService/bin/Release/net48 "$RUN_DIR/web/bin"
cp node_modules/jquery/dist/jquery.min.js "$RUN_DIR/web/Images/Js/jquery.js"
cp -r stubs/Editor "$RUN_DIR/web/Editor"

trap 'kill $(jobs -p) 2>/dev/null' EXIT
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServerStub.dll --port "$SQL_PORT" --data "$RUN_DIR/data" > "$RUN_DIR/sql.log" 2>&1 &
mkdir -p "$RUN_DIR/nginx"
cat > "$RUN_DIR/nginx/nginx.conf" <<CONF
daemon off;
user root;
worker_processes 1;
error_log $RUN_DIR/nginx/error.log;
pid $RUN_DIR/nginx/nginx.pid;
events { worker_connections 256; }
http {
  access_log off;
  client_max_body_size 64m;
  client_body_temp_path $RUN_DIR/nginx/body;
  fastcgi_temp_path $RUN_DIR/nginx/fastcgi;
  proxy_temp_path $RUN_DIR/nginx/proxy;
  uwsgi_temp_path $RUN_DIR/nginx/uwsgi;
  scgi_temp_path $RUN_DIR/nginx/scgi;
  server {
    listen 127.0.0.1:$WEB_PORT;
    root $RUN_DIR/web;
    location = / { try_files /Index.html /Default.aspx; }
    location / {
      fastcgi_pass unix:$RUN_DIR/fastcgi.sock;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
(cd "$RUN_DIR/web" && MONO_IOMAP=all MONO_MANAGED_WATCHER=1 exec fastcgi-mono-server4 /applications=/:. /socket=unix:"$RUN_DIR/fastcgi.sock") > "$RUN_DIR/web.log" 2>&1 &
nginx -c "$RUN_DIR/nginx/nginx.conf" -p "$RUN_DIR/nginx" > "$RUN_DIR/nginx/out.log" 2>&1 &
for i in $(seq 1 120); do
  grep -q listening "$RUN_DIR/sql.log" && curl -sf -o /dev/null "http://127.0.0.1:$WEB_PORT/Installer/Index.htm" && break
  sleep 0.5
done
echo "Velvara Comic: http://127.0.0.1:$WEB_PORT/ (installer: Installer/Index.htm, admin: Admin.ashx; SQL Server stand-in: 127.0.0.1,$SQL_PORT)"
wait
