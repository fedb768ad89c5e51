#!/usr/bin/env bash
# Installs with apt-get whatever the program needs and is missing (Debian 12).
# Quiet and quick when everything is there. The .NET SDK is expected on the machine already.
set -euo pipefail
. "$(dirname "${BASH_SOURCE[0]}")/env.sh"

missing=()
need() { # need PACKAGE CHECK-COMMAND...
    local pkg=$1; shift
    "$@" >/dev/null 2>&1 || missing+=("$pkg")
}
have() { command -v "$1"; }
have_any() { local c; for c; do command -v "$c" && return 0; done; return 1; }

# mono + the 4.x framework with System.Web, and mcs (ASP.NET compiles .aspx pages at run time)
need mono-devel             bash -c 'command -v mono && command -v mcs && test -e /usr/lib/mono/4.5/System.Web.dll && test -e /usr/lib/mono/4.5/Facades/netstandard.dll'
need mono-fastcgi-server4   have fastcgi-mono-server4
need nginx-light            have nginx
need mariadb-server         bash -c '(command -v mariadbd || command -v mysqld || test -x /usr/sbin/mariadbd) && command -v mariadb-install-db'
need mariadb-client         have_any mariadb mysql
need curl                   have curl
need python3                have python3          # .ci/run and ../shared/limits.py

if ((${#missing[@]})); then
    bralera_log "installing: ${missing[*]}"
    SUDO=()
    if [ "$(id -u)" != 0 ]; then
        command -v sudo >/dev/null || { bralera_log "need root (or sudo) to install: ${missing[*]}"; exit 1; }
        SUDO=(sudo)
    fi
    export DEBIAN_FRONTEND=noninteractive
    # Keep the packages' maintainer scripts from starting system services (nginx on :80, mariadb on :3306):
    # this project runs its own private instances.
    policy=/usr/sbin/policy-rc.d
    added_policy=
    if [ ! -e "$policy" ]; then
        printf '#!/bin/sh\nexit 101\n' | "${SUDO[@]}" tee "$policy" >/dev/null
        "${SUDO[@]}" chmod 755 "$policy"
        added_policy=1
    fi
    cleanup() { [ -z "$added_policy" ] || "${SUDO[@]}" rm -f "$policy"; }
    trap cleanup EXIT
    "${SUDO[@]}" apt-get update -qq
    "${SUDO[@]}" apt-get install -y -qq --no-install-recommends "${missing[@]}" >"$BRALERA_RUN_DIR/apt-install.log" 2>&1 || {
        tail -n 40 "$BRALERA_RUN_DIR/apt-install.log" >&2
        bralera_log "apt-get install failed (log: $BRALERA_RUN_DIR/apt-install.log)"
        exit 1
    }
    bralera_log "installed: ${missing[*]}"
fi

if ! command -v dotnet >/dev/null 2>&1; then
    bralera_log "the .NET SDK (dotnet) is not on PATH; install it (https://dot.net) and run again"
    exit 1
fi
