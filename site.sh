#!/usr/bin/env bash
# Starts or stops the web site in site/: builds the module, copies the assemblies into site/bin and
# serves the site with fastcgi-mono-server4 behind nginx, both on 127.0.0.1.
#   ./site.sh start    build and start; prints the address
#   ./site.sh stop     stop what start started
# The site is served from a copy in SITE_RUN (default .run/ at the root), which also keeps its data
# (App_Data), logs and the server configuration; SITE_PORT (default 8090) and FASTCGI_PORT
# (default 9090) choose the ports. The spam-check service that comments are checked with
# (stubs/SpamService) is started with the site, on a free port of 127.0.0.1; its address goes into
# the site's setting AkismetServiceUrl.
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
run="${SITE_RUN:-$root/.run}"
port="${SITE_PORT:-8090}"
fcgi="${FASTCGI_PORT:-9090}"

stop() {
    for name in nginx fastcgi spam-service; do
        if [ -f "$run/$name.pid" ]; then
            pid="$(cat "$run/$name.pid")"
            kill "$pid" 2>/dev/null || true
            for i in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
            rm -f "$run/$name.pid"
        fi
    done
}

start() {
    stop
    mkdir -p "$run/site/bin" "$run/site/App_Data"
    dotnet build "$root/src/Telerik.Cms.Engine.csproj" -nologo -v q > "$run/build.log" || { cat "$run/build.log"; exit 1; }
    # The site's pages and settings; its data (App_Data) only where the run folder has none yet.
    find "$root/site" -mindepth 1 -maxdepth 1 ! -name App_Data -exec cp -r {} "$run/site/" \;
    cp -rn "$root/site/App_Data/." "$run/site/App_Data/"
    cp "$root"/src/bin/Debug/net48/*.dll "$run/site/bin/"
    dotnet build "$root/stubs/SpamService/SpamService.csproj" -nologo -v q >> "$run/build.log" || { cat "$run/build.log"; exit 1; }
    rm -f "$run/spam-service.url"
    nohup mono "$root/stubs/SpamService/bin/Debug/net48/SpamService.exe" --key harbour-site-key \
        --url-file "$run/spam-service.url" > "$run/spam-service.log" 2>&1 &
    echo $! > "$run/spam-service.pid"
    for i in $(seq 1 50); do [ -s "$run/spam-service.url" ] && break; sleep 0.2; done
    [ -s "$run/spam-service.url" ] || { echo "The spam service did not start; see $run/spam-service.log" >&2; stop; exit 1; }
    sed -i "s#<add key=\"AkismetServiceUrl\" value=\"[^\"]*\"/>#<add key=\"AkismetServiceUrl\" value=\"$(cat "$run/spam-service.url")\"/>#" "$run/site/web.config"
    cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
    access_log $run/nginx-access.log;
    client_body_temp_path $run/client_body;
    fastcgi_temp_path $run/fastcgi_temp;
    proxy_temp_path $run/proxy_temp;
    uwsgi_temp_path $run/uwsgi_temp;
    scgi_temp_path $run/scgi_temp;
    client_max_body_size 64m;
    server {
        listen 127.0.0.1:$port;
        root $run/site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$fcgi;
        }
    }
}
CONF
    # What the site logs (to Trace) goes to fastcgi.log.
    MONO_TRACE_LISTENER=Console.Error MONO_IOMAP=all nohup fastcgi-mono-server4 /socket=tcp:127.0.0.1:$fcgi /applications=/:"$run/site/" \
        > "$run/fastcgi.log" 2>&1 &
    echo $! > "$run/fastcgi.pid"
    nginx -c "$run/nginx.conf" -p "$run" 2> "$run/nginx-start.log" || { cat "$run/nginx-start.log"; stop; exit 1; }
    for i in $(seq 1 60); do
        if [ "$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/Login.aspx")" = 200 ]; then
            echo "The site runs at http://127.0.0.1:$port/"
            return 0
        fi
        sleep 1
    done
    echo "The site did not answer; see $run/fastcgi.log" >&2
    stop
    exit 1
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
