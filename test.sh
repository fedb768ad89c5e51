#!/usr/bin/env bash
# Runs the tests: installs what is missing, starts MariaDB, builds src/ and tests/, recreates the
# test database ${BRALERA_DB_NAME}_test from db/schema.sql, starts the program in the background
# (as ./start.sh does, same ports, on the test database) for the tests that ask it over HTTP, runs
# the xunit console runner under Mono, then stops the program. Exits non-zero when a test fails.
# Extra arguments go to the xunit runner, e.g. ./test.sh -class Bralera.Web.WebAPI.Tests.UserHandlerTests
# MariaDB is left running (as with ./start.sh); ./start.sh --stop stops it.
set -euo pipefail
cd "$(dirname "${BASH_SOURCE[0]}")"
. scripts/env.sh
. scripts/db.sh
. scripts/serve.sh

XUNIT_VERSION=2.9.3
TEST_PROJECT=tests/Bralera.Web.WebAPI.Tests.csproj
TEST_DLL_NAME=Bralera.Web.WebAPI.Tests.dll

scripts/install.sh
db_start

bralera_log "building src and tests"
dotnet build src/Bralera.Web.WebAPI.csproj -c Debug -nologo -v quiet -clp:NoSummary
dotnet build "$TEST_PROJECT" -c Debug -nologo -v quiet -clp:NoSummary

TEST_DB="${BRALERA_DB_NAME}_test"
load_schema "$TEST_DB"
export BRALERA_DB_NAME="$TEST_DB"   # the tests and the program started below use the test database

# the xunit console runner from the NuGet cache (restored by the test project's package reference)
find_runner() {
    local roots=() r f
    [ -n "${NUGET_PACKAGES:-}" ] && roots+=("$NUGET_PACKAGES")
    r=$(dotnet nuget locals global-packages --list 2>/dev/null | sed -n 's/^[^:]*global-packages: *//p') || true
    [ -n "$r" ] && roots+=("$r")
    roots+=("$HOME/.nuget/packages")
    for r in "${roots[@]}"; do
        f="${r%/}/xunit.runner.console/$XUNIT_VERSION/tools/net48/xunit.console.exe"
        [ -f "$f" ] && { echo "$f"; return 0; }
    done
    for r in "${roots[@]}"; do   # any other version / net4x flavour
        f=$(ls -1d "${r%/}"/xunit.runner.console/*/tools/net4*/xunit.console.exe 2>/dev/null | sort -V | tail -n 1) || true
        [ -n "$f" ] && { echo "$f"; return 0; }
    done
    return 1
}
RUNNER=$(find_runner) || {
    bralera_log "xunit.console.exe (xunit.runner.console $XUNIT_VERSION) not found in the NuGet cache;"
    bralera_log "the test project must reference the package xunit.runner.console $XUNIT_VERSION"
    exit 1
}
TEST_DLL=$(find tests/bin -name "$TEST_DLL_NAME" -type f -printf '%T@ %p\n' 2>/dev/null | sort -n | tail -n 1 | cut -d' ' -f2-)
[ -n "$TEST_DLL" ] || { bralera_log "$TEST_DLL_NAME not found under tests/bin"; exit 1; }

# the hosted program, for the tests that need the ASP.NET runtime; restarted if it was already up,
# so that it uses the test database
serve_stop
trap 'serve_stop' EXIT
trap 'exit 130' INT
trap 'exit 143' TERM
serve_start

# Mono workaround: in a second AppDomain (xunit's default), once System.Web's configuration system is
# touched (any HttpContext/HttpResponse use), ConfigurationManager only sees machine.config and loses the
# test assembly's .config (= src/web.config). So the runner runs without AppDomains, from a copy whose
# own xunit.console.exe.config is the test assembly's config.
RUNNER_DIR="$BRALERA_RUN_DIR/xunit"
rm -rf "$RUNNER_DIR"
mkdir -p "$RUNNER_DIR"
cp -R "$(dirname "$RUNNER")"/. "$RUNNER_DIR"/
if [ -f "$TEST_DLL.config" ]; then
    cp "$TEST_DLL.config" "$RUNNER_DIR/xunit.console.exe.config"
else
    cp "$BRALERA_WEB_ROOT/web.config" "$RUNNER_DIR/xunit.console.exe.config"
fi

bralera_log "running $TEST_DLL"
set +e
MONO_IOMAP=all mono --debug "$RUNNER_DIR/xunit.console.exe" "$TEST_DLL" -noappdomain -noshadow \
    -xml "$BRALERA_RUN_DIR/test-results.xml" "$@"
rc=$?
set -e
# the plain closing line: N passed, N failed, N skipped
python3 - "$BRALERA_RUN_DIR/test-results.xml" <<'PY' || true
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().findall("assembly")
n = lambda k: sum(int(x.get(k, 0)) for x in a)
print(f"{n('passed')} passed, {n('failed') + n('errors')} failed, {n('skipped')} skipped")
PY
[ $rc = 0 ] || bralera_log "tests failed (runner exit code $rc)"
exit $rc
