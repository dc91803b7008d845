#!/usr/bin/env bash
# Builds the libraries, puts them in the site's bin/ and serves the site (default: this folder)
# with fastcgi-mono-server4 on 127.0.0.1:9000 behind nginx on http://127.0.0.1:8080/.
set -euo pipefail
export MONO_IOMAP=all
here=$(cd "$(dirname "$0")" && pwd)
site=$(cd "${1:-$here}" && pwd)
dotnet build "$here/../../VelveTia.FrameWork/VelveTia.FrameWork.csproj" -c Release -nologo -v q > /dev/null
dotnet build "$here/../../VelveTia.Logging/VelveTia.Logging.csproj" -c Release -nologo -v q > /dev/null
mkdir -p "$site/bin"
cp "$here"/../../VelveTia.{FrameWork,Logging}/bin/Release/net48/VelveTia.*.dll "$site/bin/"

[ -f /tmp/velvetia-fastcgi.pid ] && kill "$(cat /tmp/velvetia-fastcgi.pid)" 2> /dev/null && sleep 1 || true
(cd "$site" && { nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9000 > /tmp/velvetia-fastcgi.log 2>&1 & echo $! > /tmp/velvetia-fastcgi.pid; })
cat > /tmp/velvetia-nginx.conf <<CONF
daemon on;
pid /tmp/velvetia-nginx.pid;
error_log /tmp/velvetia-nginx-error.log;
events {}
http {
  access_log off;
  client_body_temp_path /tmp/velvetia-nginx-body;
  fastcgi_temp_path /tmp/velvetia-nginx-fastcgi;
  server {
    listen 127.0.0.1:8080;
    root $site;
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
[ -f /tmp/velvetia-nginx.pid ] && kill "$(cat /tmp/velvetia-nginx.pid)" 2> /dev/null && sleep 1 || true
nginx -c /tmp/velvetia-nginx.conf
for i in $(seq 1 60); do curl -sf -o /dev/null http://127.0.0.1:8080/Default.aspx && break; sleep 1; done
echo "serving $site at http://127.0.0.1:8080/"
