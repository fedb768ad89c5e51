#!/usr/bin/env bash
# Serving part of start.sh: fastcgi-mono-server4 on 127.0.0.1:$BRALERA_FCGI_PORT for the web root
# ($BRALERA_WEB_ROOT, default src/), and nginx on 127.0.0.1:$BRALERA_HTTP_PORT in front of it,
# configured from config/nginx.conf into .run/nginx.conf. Pids and logs go to .run/.
#   scripts/serve.sh start    start both in the background (returns once HTTP answers)
#   scripts/serve.sh stop     stop both
#   scripts/serve.sh status   exit 0 when both are running
# Sourced, it defines serve_start / serve_stop / serve_wait / serve_running (used by start.sh).
. "$(dirname "${BASH_SOURCE[0]}")/env.sh"

FCGI_PIDFILE="$BRALERA_RUN_DIR/fastcgi.pid"
NGINX_PIDFILE="$BRALERA_RUN_DIR/nginx.pid"       # written by nginx itself (config: pid)
NGINX_CONF="$BRALERA_RUN_DIR/nginx.conf"
BRALERA_BASE_URL="http://127.0.0.1:$BRALERA_HTTP_PORT/"
export BRALERA_BASE_URL

_pid_alive() { [ -s "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }
_port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

serve_running() { _pid_alive "$FCGI_PIDFILE" && _pid_alive "$NGINX_PIDFILE"; }

_write_nginx_conf() {
    local user_line=""
    [ "$(id -u)" = 0 ] && user_line="user root;"   # workers write the temp paths in .run/
    mkdir -p "$BRALERA_RUN_DIR"/nginx/{client_body,proxy,fastcgi,uwsgi,scgi}
    sed -e "s|@RUN_DIR@|$BRALERA_RUN_DIR|g" \
        -e "s|@WEB_ROOT@|$BRALERA_WEB_ROOT|g" \
        -e "s|@HTTP_PORT@|$BRALERA_HTTP_PORT|g" \
        -e "s|@FCGI_PORT@|$BRALERA_FCGI_PORT|g" \
        -e "s|@USER_LINE@|$user_line|g" \
        "$BRALERA_ROOT/config/nginx.conf" >"$NGINX_CONF"
}

# Waits until ASP.NET answers through nginx (any HTTP status but 502/503/504); $1 = timeout in s.
serve_wait() {
    local timeout=${1:-180} i code
    for ((i = 0; i < timeout * 2; i++)); do
        code=$(curl -s -o /dev/null -w '%{http_code}' --max-time 30 "${BRALERA_BASE_URL}__ready" 2>/dev/null) || code=000
        case "$code" in 000 | 502 | 503 | 504) ;; *) return 0 ;; esac
        if ! serve_running; then
            bralera_log "the server stopped while starting; see $BRALERA_RUN_DIR/fastcgi.log, fastcgi.out, nginx-error.log"
            tail -n 30 "$BRALERA_RUN_DIR/fastcgi.out" "$BRALERA_RUN_DIR/nginx-error.log" >&2 2>/dev/null || true
            return 1
        fi
        sleep 0.5
    done
    bralera_log "no answer from $BRALERA_BASE_URL within ${timeout}s"
    return 1
}

serve_start() {
    if serve_running; then
        bralera_log "already serving at $BRALERA_BASE_URL"
        return 0
    fi
    serve_stop   # leftovers of a half-started run
    local p
    for p in "$BRALERA_HTTP_PORT" "$BRALERA_FCGI_PORT"; do
        if _port_open "$p"; then
            bralera_log "port 127.0.0.1:$p is taken by another program (set BRALERA_HTTP_PORT / BRALERA_FCGI_PORT)"
            return 1
        fi
    done
    command -v fastcgi-mono-server4 >/dev/null || { bralera_log "fastcgi-mono-server4 missing (scripts/install.sh)"; return 1; }
    _write_nginx_conf

    # MONO_IOMAP=all: case-insensitive paths as on Windows (Mono 6.8 ignores it where unsupported).
    # --debug: file/line numbers in stack traces. setsid: own session, survives the caller's Ctrl-C
    # only when started with --background; the foreground start.sh stops it in its trap.
    bralera_log "starting fastcgi-mono-server4 on 127.0.0.1:$BRALERA_FCGI_PORT (web root $BRALERA_WEB_ROOT)"
    (
        cd "$BRALERA_WEB_ROOT"
        export MONO_IOMAP=all MONO_ENV_OPTIONS="${MONO_ENV_OPTIONS:---debug}"
        exec setsid fastcgi-mono-server4 \
            "/applications=/:$BRALERA_WEB_ROOT" \
            "/socket=tcp:127.0.0.1:$BRALERA_FCGI_PORT" \
            "/logfile=$BRALERA_RUN_DIR/fastcgi.log" /loglevels=Standard \
            </dev/null >>"$BRALERA_RUN_DIR/fastcgi.out" 2>&1
    ) &
    echo $! >"$FCGI_PIDFILE"

    bralera_log "starting nginx on 127.0.0.1:$BRALERA_HTTP_PORT"
    rm -f "$NGINX_PIDFILE"
    setsid nginx -p "$BRALERA_RUN_DIR/nginx" -e "$BRALERA_RUN_DIR/nginx-error.log" -c "$NGINX_CONF" \
        </dev/null >>"$BRALERA_RUN_DIR/nginx.out" 2>&1 &
    local ngx=$! i
    for ((i = 0; i < 50; i++)); do
        [ -s "$NGINX_PIDFILE" ] && break
        kill -0 "$ngx" 2>/dev/null || break
        sleep 0.1
    done
    if ! _pid_alive "$NGINX_PIDFILE"; then
        bralera_log "nginx did not start:"
        tail -n 20 "$BRALERA_RUN_DIR/nginx-error.log" "$BRALERA_RUN_DIR/nginx.out" >&2 2>/dev/null || true
        serve_stop
        return 1
    fi
    serve_wait 180 || { serve_stop; return 1; }
}

_stop_pidfile() {
    local f=$1 pid i
    [ -s "$f" ] || return 0
    pid=$(cat "$f")
    if kill -0 "$pid" 2>/dev/null; then
        kill -TERM "$pid" 2>/dev/null || true
        for ((i = 0; i < 50; i++)); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
        kill -KILL "$pid" 2>/dev/null || true
    fi
    rm -f "$f"
}

serve_stop() {
    _stop_pidfile "$NGINX_PIDFILE"
    _stop_pidfile "$FCGI_PIDFILE"
}

if [ "${BASH_SOURCE[0]}" = "$0" ]; then
    set -euo pipefail
    case "${1:-start}" in
        start) serve_start && echo "$BRALERA_BASE_URL" ;;
        stop) serve_stop ;;
        status) serve_running ;;
        *) echo "usage: $0 [start|stop|status]" >&2; exit 2 ;;
    esac
fi
