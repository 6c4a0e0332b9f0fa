#!/usr/bin/env bash
# Builds the module, lays out the example site in site/, starts PostgreSQL, the Mono FastCGI
# server and nginx on 127.0.0.1, seeds module 1 on tab 1, and prints the address.
set -euo pipefail
cd "$(dirname "$0")/.."
top=$(pwd)
port=${PORT:-8080}
fcgi=${FCGI_PORT:-9000}
bash setup.sh
dotnet build src -c Release -v q -nologo >/dev/null

rm -rf site && mkdir -p site/bin site/DesktopModules/dorlaBex site/Resources site/Portals/0 run
cp src/bin/Release/net48/*.dll site/bin/
cp example/Web.config example/Default.aspx example/Handler.ashx site/
cp -r src/FormEdit.ascx src/App_LocalResources site/DesktopModules/dorlaBex/
cp stubs/SharedResources.resx site/Resources/
PGPASSWORD=form psql -q -h 127.0.0.1 -U form -d form -c \
    "INSERT INTO modules VALUES (1, 0, 1, 1, 'belverex Form', 'dorlaBex') ON CONFLICT DO NOTHING"

# Stops an example started before, from this folder or another.
pkill -f "fastcgi-mono-server4.* /socket=tcp:127.0.0.1:$fcgi " || true
pkill -f "nginx -c .*/run/nginx.conf" || true
sleep 1
export MONO_IOMAP=all
nohup fastcgi-mono-server4 /socket=tcp:127.0.0.1:$fcgi /applications=/:$top/site/ >run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid
cat > run/nginx.conf <<CONF
pid $top/run/nginx.pid;
error_log $top/run/nginx-error.log;
events {}
http {
    access_log $top/run/nginx-access.log;
    client_body_temp_path $top/run/body;
    fastcgi_temp_path $top/run/fastcgi;
    proxy_temp_path $top/run/proxy;
    uwsgi_temp_path $top/run/uwsgi;
    scgi_temp_path $top/run/scgi;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$port;
        root $top/site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param HTTPS off;
            fastcgi_pass 127.0.0.1:$fcgi;
        }
    }
}
CONF
nginx -c "$top/run/nginx.conf"
url="http://127.0.0.1:$port/Default.aspx?tabid=1"
for _ in $(seq 1 60); do curl -sf -o /dev/null "$url" && break; sleep 2; done
curl -sf -o /dev/null "$url"
echo "$url"
