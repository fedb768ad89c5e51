#!/usr/bin/env bash
# Starts the program: installs what is missing, builds, starts MariaDB (scripts/db.sh), then the
# FastCGI server and nginx (scripts/serve.sh), prints the base URL and stays up until killed;
# on exit it stops the FastCGI server and nginx. MariaDB is left running (it is shared with
# ./test.sh); `./start.sh --stop` stops everything, MariaDB included.
#   ./start.sh                  run in the foreground
#   ./start.sh --background     start, print the URL and return (stop with ./start.sh --stop)
#   ./start.sh --stop           stop the FastCGI server, nginx and MariaDB
# Settings: scripts/env.sh (BRALERA_HTTP_PORT, BRALERA_FCGI_PORT, BRALERA_DB_* ...).
set -euo pipefail
cd "$(dirname "${BASH_SOURCE[0]}")"
. scripts/env.sh
. scripts/serve.sh
. scripts/db.sh

mode=foreground
case "${1:-}" in
    "") ;;
    --background | -b) mode=background ;;
    --stop)
        serve_stop
        db_stop
        bralera_log "stopped"
        exit 0
        ;;
    *) echo "usage: $0 [--background|--stop]" >&2; exit 2 ;;
esac

scripts/install.sh
if [ -z "${BRALERA_SKIP_BUILD:-}" ]; then
    bralera_log "building src/Bralera.Web.WebAPI.csproj"
    dotnet build src/Bralera.Web.WebAPI.csproj -c Debug -nologo -v quiet -clp:NoSummary
fi
db_start

if [ "$mode" = foreground ]; then
    trap 'serve_stop' EXIT
    trap 'exit 130' INT
    trap 'exit 143' TERM
fi
serve_start
echo "$BRALERA_BASE_URL"
[ "$mode" = background ] && exit 0

bralera_log "serving at $BRALERA_BASE_URL (Ctrl-C to stop; logs in $BRALERA_RUN_DIR)"
while serve_running; do
    sleep 2 &
    wait $! || true
done
bralera_log "the FastCGI server or nginx stopped; see $BRALERA_RUN_DIR/fastcgi.out, nginx-error.log"
exit 1
