#!/usr/bin/env bash
# Builds IdServer and serves it at http://127.0.0.1:$IDSERVER_PORT/MA.asmx/<method> until stopped:
# nginx -> fastcgi-mono-server4 (port + 1) -> the service, with the mail stand-in of stubs/ (port + 2).
# IDSERVER_RUN (default: run/) holds the database, the Web.config in use, the mail received and the logs.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run=$(mkdir -p "${IDSERVER_RUN:-$root/run}" && cd "${IDSERVER_RUN:-$root/run}" && pwd)
port=${IDSERVER_PORT:-8080}
fcgi=$((port + 1))
smtp=$((port + 2))

packages="mono-devel mono-fastcgi-server4 nginx-light libmono-sqlite4.0-cil ca-certificates-mono python3-aiosmtpd sqlite3 openssl"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi

dotnet build "$root/src/IdServer.csproj" -nologo -v q

cd "$run"
ln -sfn "$root/src/bin" bin
ln -sfn "$root/src/App_Data" App_Data
ln -sfn "$root/src/MA.asmx" MA.asmx
sed "s/key=\"smtp_port\" value=\"[0-9]*\"/key=\"smtp_port\" value=\"$smtp\"/" "$root/src/Web.config" > Web.config
[ -f IdServer.db ] || sqlite3 IdServer.db < "$root/src/App_Data/schema.sql"
mkdir -p mail tmp

# the mail stand-in's certificate, one for every run: cert-sync --user leaves Mono trusting only the one it is given
certs=$HOME/.config/idserver-smtp
if [ ! -f "$certs/cert.pem" ]; then
  mkdir -p "$certs"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -keyout "$certs/key.pem" -out "$certs/cert.pem" 2>/dev/null
fi
cert-sync --quiet --user "$certs/cert.pem"

cat > nginx.conf <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/tmp;
  fastcgi_temp_path $run/tmp;
  server {
    listen 127.0.0.1:$port;
    root $run;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fcgi;
    }
  }
}
CONF

trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
trap exit INT TERM
/usr/bin/python3 "$root/stubs/smtp_server.py" Web.config mail "$certs/cert.pem" "$certs/key.pem" > smtp.log 2>&1 &
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$run" /socket=tcp:127.0.0.1:$fcgi > fastcgi.log 2>&1 &
nginx -c "$run/nginx.conf" -p "$run" &
echo "IdServer: http://127.0.0.1:$port/MA.asmx (data and logs in $run)"
wait -n
