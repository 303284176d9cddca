#!/bin/bash
# ./run.sh test  : install what is missing, start MariaDB and Redis, load the schema, build, serve the site, run the tests.
# ./run.sh start : the same setup, then the site at http://localhost:8080/ until stopped (Ctrl-C).
set -e
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
SITE=$ROOT/src/PaymentGateway

setup() {
  local missing=""
  for package in mono-complete mono-fastcgi-server4 nginx-light mariadb-server redis-server; do
    dpkg -s $package >/dev/null 2>&1 || missing="$missing $package"
  done
  if [ -n "$missing" ]; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
  fi
  mkdir -p "$RUN"
  mysqladmin ping >/dev/null 2>&1 || service mariadb start
  redis-cli ping >/dev/null 2>&1 || redis-server --daemonize yes --bind 127.0.0.1 --port 6379 --save ""
  mysql < "$SITE/App_Data/schema.sql"
  for host in localhost 127.0.0.1; do
    mysql -e "CREATE USER IF NOT EXISTS 'pg'@'$host' IDENTIFIED BY 'pg'; GRANT ALL ON PaymentGateway.* TO 'pg'@'$host';"
  done
  redis-cli flushall >/dev/null
  dotnet build PaymentGateway.sln -nologo -v q
}

stop() {
  nginx -c "$RUN/nginx.conf" -s stop >/dev/null 2>&1 || true
  pkill -f "fastcgi-mono-server4.exe /applications=/:$SITE" || true
  pkill -f "stubs/shortener.py" || true
}

serve() {
  stop
  python3 stubs/shortener.py 8090 >"$RUN/shortener.log" 2>&1 &
  # The server's own domain reads the log4net context that crosses into it with each call, so it looks in bin/ too.
  MONO_PATH="$SITE/bin" MONO_MANAGED_WATCHER=disabled fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:9000 >"$RUN/fastcgi.log" 2>&1 &
  sed "s#__SITE__#$SITE#g; s#__RUN__#$RUN#g" nginx.conf >"$RUN/nginx.conf"
  nginx -c "$RUN/nginx.conf"
  for i in $(seq 60); do
    [ "$(curl -s -o /dev/null -w "%{http_code}" http://localhost:8080/)" = 200 ] && return 0
    sleep 1
  done
  echo "the site did not answer" >&2
  return 1
}

case "$1" in
  test)
    setup
    trap stop EXIT
    serve
    dotnet test tests/PaymentGateway.Tests/PaymentGateway.Tests.csproj -nologo
    ;;
  start)
    setup
    trap stop EXIT
    serve
    echo "Serving http://localhost:8080/ (Ctrl-C stops it)"
    wait
    ;;
  *)
    echo "usage: ./run.sh test | ./run.sh start" >&2
    exit 2
    ;;
esac
