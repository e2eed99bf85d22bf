#!/usr/bin/env bash
# Starts the program on http://127.0.0.1:8080/: installs what is missing, starts PostgreSQL, builds,
# then runs fastcgi-mono-server4 on the web root (src/) behind nginx.
set -euo pipefail
cd "$(dirname "$0")"
bash .ci/setup
dotnet build src/Web.csproj -v q -nologo
dotnet build stubs/LabelaryService/LabelaryService.csproj -v q -nologo -o .run/labels
run="$PWD/.run"; mkdir -p "$run"
[ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
[ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
[ -f "$run/labels.pid" ] && kill "$(cat "$run/labels.pid")" 2>/dev/null || true
sleep 1
sed -e "s|RUN|$run|g" -e "s|ROOT|$PWD/src|g" host/nginx.conf > "$run/nginx.conf"
nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
# The label-rendering stand-in that Web.config's LabelRenderingUrl points at.
nohup mono "$run/labels/LabelaryService.exe" http://127.0.0.1:8095/ > "$run/labels.log" 2>&1 &
echo $! > "$run/labels.pid"
nginx -c "$run/nginx.conf"
echo "Tablet Director is starting at http://127.0.0.1:8080/"
