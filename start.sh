#!/bin/bash
# Installs what is missing, builds, prepares the database and serves src/ on http://127.0.0.1:8080/
set -e
cd "$(dirname "$0")"
need=""
for p in mono-devel mono-fastcgi-server4 nginx-light postgresql curl; do dpkg -s $p >/dev/null 2>&1 || need="$need $p"; done
if [ -n "$need" ]; then apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need; fi
dotnet build src -v q -nologo
service postgresql start
db() { runuser -u postgres -- psql -qtAc "$1"; }
[ -n "$(db "select 1 from pg_roles where rolname='sysbase'")" ] || db "create role sysbase login password 'sysbase'"
[ -n "$(db "select 1 from pg_database where datname='sysbase'")" ] || db "create database sysbase owner sysbase"
PGPASSWORD=sysbase psql -q -h localhost -U sysbase sysbase -f src/schema.sql
mkdir -p run
pkill -f "nginx -p .* -c nginx.conf" || true
pkill -f fastcgi-mono-server4 && sleep 1 || true
setsid fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > run/fastcgi.log 2>&1 < /dev/null &
nginx -p "$PWD" -c nginx.conf -e run/nginx.log
url=http://127.0.0.1:8080/Base_FormConfig/SysFormExportTemple.aspx
for i in $(seq 60); do curl -sf -o /dev/null "$url" && break; sleep 1; done
curl -sf -o /dev/null "$url"
echo "Serving $url?iFormID=..."
