# shellcheck shell=bash
# Settings shared by start.sh, test.sh, .ci/run and scripts/*.sh (sourced, not run).
# Every value can be overridden from the environment.

BRALERA_ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"

: "${BRALERA_DB_HOST:=127.0.0.1}"
: "${BRALERA_DB_PORT:=3307}"          # not 3306, so a system MariaDB/MySQL never clashes
: "${BRALERA_DB_NAME:=bralera}"
: "${BRALERA_DB_USER:=bralera}"
: "${BRALERA_DB_PASSWORD:=bralera}"
: "${BRALERA_HTTP_PORT:=8080}"        # nginx
: "${BRALERA_FCGI_PORT:=9000}"        # fastcgi-mono-server4 (TCP, 127.0.0.1 only)

: "${BRALERA_DATA_DIR:=$BRALERA_ROOT/.data}"   # MariaDB data (git-ignored)
: "${BRALERA_RUN_DIR:=$BRALERA_ROOT/.run}"     # pids, logs, sockets, nginx temp paths (git-ignored)
: "${BRALERA_WEB_ROOT:=$BRALERA_ROOT/src}"     # the ASP.NET application (bin/ holds the assembly)

# statements the SQL Server stand-in (stubs/SqlServer) could not rewrite
: "${BRALERA_SQL_LOG:=$BRALERA_RUN_DIR/sqlserver-standin.log}"
# the entry files the stand-ins (stubs/) read: WeChat codes, IoT devices, places, ... (see README)
: "${BRALERA_STUB_DATA:=$BRALERA_ROOT/stubs/data}"

BRALERA_DB_SOCKET="$BRALERA_RUN_DIR/mysqld.sock"
if [ ${#BRALERA_DB_SOCKET} -gt 100 ]; then   # unix socket paths are limited to 107 bytes
    BRALERA_DB_SOCKET="${TMPDIR:-/tmp}/bralera-$(printf %s "$BRALERA_ROOT" | md5sum | cut -c1-8)-mysqld.sock"
fi

export BRALERA_ROOT BRALERA_DB_HOST BRALERA_DB_PORT BRALERA_DB_NAME BRALERA_DB_USER BRALERA_DB_PASSWORD \
       BRALERA_HTTP_PORT BRALERA_FCGI_PORT BRALERA_DATA_DIR BRALERA_RUN_DIR BRALERA_WEB_ROOT BRALERA_DB_SOCKET \
       BRALERA_SQL_LOG BRALERA_STUB_DATA

export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1 DOTNET_SKIP_FIRST_TIME_EXPERIENCE=1

mkdir -p "$BRALERA_DATA_DIR" "$BRALERA_RUN_DIR"

bralera_log() { printf '[bralera] %s\n' "$*" >&2; }
