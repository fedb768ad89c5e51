#!/usr/bin/env bash
# Private MariaDB for this checkout: data in .data/mysql, socket/pid/log in .run/, TCP on
# 127.0.0.1:$BRALERA_DB_PORT. Run it to start MariaDB (idempotent) and create the user and the
# database (from db/schema.sql) when new. Source it to get the functions:
#   db_start            start (or find running) MariaDB, create user + database when new
#   db_stop             stop it
#   load_schema NAME    (re)create database NAME from db/schema.sql (drops it first)
#   db_sql [ARGS]       mariadb client as the admin (socket) account
#   db_app_sql [ARGS]   mariadb client as the application user over TCP
. "$(dirname "${BASH_SOURCE[0]}")/env.sh"

DB_DATADIR="$BRALERA_DATA_DIR/mysql"
DB_CNF="$BRALERA_RUN_DIR/my.cnf"
DB_PIDFILE="$BRALERA_RUN_DIR/mysqld.pid"
DB_LOG="$BRALERA_RUN_DIR/mysqld.log"
DB_SCHEMA="$BRALERA_ROOT/db/schema.sql"
# admin account: unix_socket authentication for the OS user running this script
DB_ADMIN="$(id -un)"

_db_server_bin() {
    local b
    for b in mariadbd mysqld /usr/sbin/mariadbd /usr/sbin/mysqld; do
        command -v "$b" 2>/dev/null && return 0
    done
    bralera_log "MariaDB server not found (run scripts/install.sh)"; return 1
}
_db_client_bin() { command -v mariadb 2>/dev/null || command -v mysql; }
_db_admin_bin() { command -v mariadb-admin 2>/dev/null || command -v mysqladmin; }

_db_write_cnf() {
    local user_line=""
    [ "$(id -u)" = 0 ] && user_line="user=root"
    cat >"$DB_CNF" <<CNF
[mysqld]
$user_line
datadir=$DB_DATADIR
port=$BRALERA_DB_PORT
bind-address=127.0.0.1
socket=$BRALERA_DB_SOCKET
pid-file=$DB_PIDFILE
log-error=$DB_LOG
skip-name-resolve
lower_case_table_names=1
character-set-server=utf8mb4
collation-server=utf8mb4_general_ci
init-connect='SET NAMES utf8mb4 COLLATE utf8mb4_general_ci'
sql_mode=STRICT_TRANS_TABLES,ERROR_FOR_DIVISION_BY_ZERO,NO_AUTO_CREATE_USER,NO_ENGINE_SUBSTITUTION,NO_BACKSLASH_ESCAPES
default-time-zone=SYSTEM
innodb_buffer_pool_size=128M
innodb_log_file_size=48M
innodb_use_native_aio=0
max_connections=200
# wide tables (sms_WorkOrder) exceed the strict inline row-size estimate
innodb_strict_mode=0

[client]
port=$BRALERA_DB_PORT
socket=$BRALERA_DB_SOCKET
default-character-set=utf8mb4
CNF
}

db_sql() { "$(_db_client_bin)" --defaults-file="$DB_CNF" --protocol=socket -u "$DB_ADMIN" "$@"; }
db_app_sql() {
    MYSQL_PWD="$BRALERA_DB_PASSWORD" "$(_db_client_bin)" --no-defaults --default-character-set=utf8mb4 \
        --protocol=tcp -h "$BRALERA_DB_HOST" -P "$BRALERA_DB_PORT" -u "$BRALERA_DB_USER" "$@"
}

_db_pid_alive() {
    [ -s "$DB_PIDFILE" ] && kill -0 "$(cat "$DB_PIDFILE")" 2>/dev/null
}
_db_answers() {
    "$(_db_admin_bin)" --defaults-file="$DB_CNF" --protocol=socket -u "$DB_ADMIN" --connect-timeout=2 ping >/dev/null 2>&1
}

_db_wait() {
    local i
    for i in $(seq 1 120); do
        _db_answers && return 0
        if [ -n "${1:-}" ] && ! kill -0 "$1" 2>/dev/null; then
            bralera_log "MariaDB exited while starting; last lines of $DB_LOG:"
            tail -n 25 "$DB_LOG" >&2 || true
            return 1
        fi
        sleep 0.5
    done
    bralera_log "MariaDB did not answer within 60 s; last lines of $DB_LOG:"
    tail -n 25 "$DB_LOG" >&2 || true
    return 1
}

# (Re)create database $1 (default $BRALERA_DB_NAME) from db/schema.sql: drops it if it exists.
load_schema() {
    local name=${1:-$BRALERA_DB_NAME}
    db_sql -e "DROP DATABASE IF EXISTS \`$name\`;
               CREATE DATABASE \`$name\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
               GRANT ALL PRIVILEGES ON \`$name\`.* TO '$BRALERA_DB_USER'@'%';
               GRANT ALL PRIVILEGES ON \`$name\`.* TO '$BRALERA_DB_USER'@'localhost';" || return 1
    if [ -f "$DB_SCHEMA" ]; then
        # loaded as the application user, so views get it as their definer
        db_app_sql "$name" <"$DB_SCHEMA" || { bralera_log "loading $DB_SCHEMA into $name failed"; return 1; }
        bralera_log "database $name created from db/schema.sql"
    else
        bralera_log "database $name created empty ($DB_SCHEMA does not exist yet)"
    fi
}

_db_ensure_user_and_db() {
    local u=$BRALERA_DB_USER p=${BRALERA_DB_PASSWORD//\'/\'\'}
    db_sql -e "CREATE USER IF NOT EXISTS '$u'@'%' IDENTIFIED BY '$p';
               CREATE USER IF NOT EXISTS '$u'@'localhost' IDENTIFIED BY '$p';
               ALTER USER '$u'@'%' IDENTIFIED BY '$p';
               ALTER USER '$u'@'localhost' IDENTIFIED BY '$p';
               GRANT ALL PRIVILEGES ON \`$BRALERA_DB_NAME%\`.* TO '$u'@'%';
               GRANT ALL PRIVILEGES ON \`$BRALERA_DB_NAME%\`.* TO '$u'@'localhost';" || return 1
    local exists
    exists=$(db_sql -N -B -e "SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME='$BRALERA_DB_NAME'") || return 1
    if [ "$exists" = 0 ]; then
        load_schema "$BRALERA_DB_NAME"
    fi
}

db_start() {
    _db_write_cnf
    if _db_pid_alive && _db_answers; then
        _db_ensure_user_and_db
        return
    fi
    local server
    server=$(_db_server_bin) || return 1
    if _db_pid_alive; then   # started but not answering yet
        _db_wait "$(cat "$DB_PIDFILE")" && { _db_ensure_user_and_db; return; }
        return 1
    fi
    rm -f "$DB_PIDFILE"
    if [ ! -d "$DB_DATADIR/mysql" ]; then
        bralera_log "initialising MariaDB data directory $DB_DATADIR"
        rm -rf "$DB_DATADIR"
        local user_opt=()
        [ "$(id -u)" = 0 ] && user_opt=(--user=root)
        mariadb-install-db --defaults-file="$DB_CNF" "${user_opt[@]}" --skip-test-db \
            --auth-root-authentication-method=socket --auth-root-socket-user="$DB_ADMIN" \
            >"$BRALERA_RUN_DIR/mariadb-install-db.log" 2>&1 || {
            tail -n 30 "$BRALERA_RUN_DIR/mariadb-install-db.log" >&2
            bralera_log "mariadb-install-db failed"; return 1; }
    fi
    bralera_log "starting MariaDB on 127.0.0.1:$BRALERA_DB_PORT (log: $DB_LOG)"
    # setsid: its own session, so Ctrl-C in a calling script's terminal does not take it down
    setsid "$server" --defaults-file="$DB_CNF" </dev/null >>"$DB_LOG" 2>&1 &
    local pid=$!
    _db_wait "$pid" || return 1
    _db_ensure_user_and_db
}

db_stop() {
    _db_pid_alive || { rm -f "$DB_PIDFILE"; return 0; }
    local pid i
    pid=$(cat "$DB_PIDFILE")
    kill "$pid" 2>/dev/null || true
    for i in $(seq 1 60); do kill -0 "$pid" 2>/dev/null || return 0; sleep 0.5; done
    kill -9 "$pid" 2>/dev/null || true
}

if [ "${BASH_SOURCE[0]}" = "$0" ]; then
    set -euo pipefail
    case "${1:-start}" in
        start) db_start ;;
        stop) db_stop ;;
        load-schema) db_start; load_schema "${2:-$BRALERA_DB_NAME}" ;;
        *) echo "usage: $0 [start|stop|load-schema [NAME]]" >&2; exit 2 ;;
    esac
fi
