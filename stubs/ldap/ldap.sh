#!/bin/sh
# ldap.sh start|stop: the local directory server that stands in for Active Directory (Debian's slapd, schema ad-lite.schema,
# data seed.ldif). start (re)seeds the data and starts slapd on LANNOBEX_LDAP_SERVER (default 127.0.0.1:3389), the same
# setting the directory client stand-in (stubs/DirectoryServices) reads; stop ends it. Data and pid: LANNOBEX_LDAP_RUN.
set -e
stop() {
  if [ -f "$RUN/slapd.pid" ]; then
    PID=$(cat "$RUN/slapd.pid")
    if kill "$PID" 2>/dev/null; then while kill -0 "$PID" 2>/dev/null; do sleep 0.1; done; fi
    rm -f "$RUN/slapd.pid"
  fi
}
DIR=$(cd "$(dirname "$0")" && pwd)
SERVER=${LANNOBEX_LDAP_SERVER:-127.0.0.1:3389}
RUN=${LANNOBEX_LDAP_RUN:-/tmp/lannobex-ldap}
case "$1" in
start)
  command -v slapd >/dev/null && command -v ldapsearch >/dev/null || DEBIAN_FRONTEND=noninteractive apt-get install -y -q slapd ldap-utils >/dev/null
  stop
  rm -rf "$RUN"; mkdir -p "$RUN/data"
  sed -e "s|@DIR@|$DIR|g" -e "s|@RUN@|$RUN|g" "$DIR/slapd.conf.in" > "$RUN/slapd.conf"
  slapadd -q -f "$RUN/slapd.conf" -l "$DIR/seed.ldif"
  slapd -f "$RUN/slapd.conf" -h "ldap://$SERVER/"
  for i in $(seq 50); do ldapsearch -x -H "ldap://$SERVER" -s base -b "" >/dev/null 2>&1 && exit 0; sleep 0.1; done
  echo "slapd did not answer on $SERVER" >&2; exit 1 ;;
stop)
  stop ;;
*)
  echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
