#!/usr/bin/env bash
# ./site.sh start : builds the site and starts MariaDB, mono-fastcgi-server4 and nginx on 127.0.0.1.
# ./site.sh test  : starts the site, then runs the tests against it; the last line is "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
SITE=$PWD/src/Trading/uat_trading_v4.9.14_068_OTP_25nov2024_1_Page_official-develop_PG/uat_trading_v4.9.14_068_OTP_25nov2024_1_Page_official-develop
RUN=$PWD/.run
DB_PORT=3307 FCGI_PORT=9007 WEB_PORT=8087
DB="mariadb -h127.0.0.1 -P$DB_PORT -uroot"
mkdir -p "$RUN"

wait_for() { for _ in $(seq 60); do eval "$1" >/dev/null 2>&1 && return 0; sleep 1; done; echo "not started: $1" >&2; return 1; }

start() {
  dotnet build "$SITE/PaymentGateway.csproj" -nologo -v q
  if ! $DB -e 'select 1' >/dev/null 2>&1; then
    [ -d "$RUN/db" ] || mariadb-install-db --datadir="$RUN/db" --user=root --auth-root-authentication-method=normal >"$RUN/db.log" 2>&1
    mariadbd --datadir="$RUN/db" --user=root --bind-address=127.0.0.1 --port=$DB_PORT --socket="$RUN/db.sock" \
      --sql-mode=STRICT_TRANS_TABLES,NO_BACKSLASH_ESCAPES >>"$RUN/db.log" 2>&1 &
    wait_for "$DB -e 'select 1'"
  fi
  $DB < "$SITE/Database/PaymentGateway.sql"
  [ -f "$RUN/fcgi.pid" ] && kill "$(cat "$RUN/fcgi.pid")" 2>/dev/null && sleep 1
  fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FCGI_PORT >"$RUN/fcgi.log" 2>&1 &
  echo $! >"$RUN/fcgi.pid"
  cat >"$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:$WEB_PORT;
    root $SITE;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
  [ -f "$RUN/nginx.pid" ] && nginx -p "$RUN" -c "$RUN/nginx.conf" -s stop 2>/dev/null && sleep 1
  nginx -p "$RUN" -c "$RUN/nginx.conf"
  wait_for "curl -sf http://127.0.0.1:$WEB_PORT/AdminPages/Unauthorised.htm"
  echo "Site: http://127.0.0.1:$WEB_PORT/SignIn.ashx?UserId=USER&GroupId=GROUP&Product=PRODUCT"
}

case "${1:-}" in
  start) start ;;
  test)
    start
    dotnet test tests -nologo 2>&1 | tee "$RUN/test.log" || true
    grep -oE 'Failed: +[0-9]+, Passed: +[0-9]+' "$RUN/test.log" | tail -1 | awk '{print $4 " passed, " $2+0 " failed"; exit ($2+0 > 0)}'
    ;;
  *) echo "usage: $0 start|test" >&2; exit 2 ;;
esac
