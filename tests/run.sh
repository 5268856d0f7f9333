#!/usr/bin/env bash
# The test command: installs what is missing, starts the servers the tests use
# (Xvfb, moto_server for S3, Azurite for Azure blobs), runs the tests, stops what it started.
set -euo pipefail
cd "$(dirname "$0")/.."

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v Xvfb >/dev/null || need+=(xvfb)
if [ ${#need[@]} -gt 0 ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
python3 -c "import moto" 2>/dev/null || { echo "moto (5.2.1) is not installed for python3" >&2; exit 1; }
[ -x tests/node_modules/.bin/azurite-blob ] || (cd tests && npm ci --silent --no-audit --no-fund)

# Ports match tests/LormeMex.Tests/App.config.
S3_PORT=5005
AZURE_PORT=10000
work=$(mktemp -d)
pids=()
cleanup() { kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true; rm -rf "$work"; }
trap cleanup EXIT

export DISPLAY=:99
Xvfb :99 -screen 0 1280x1024x24 -nolisten tcp >"$work/xvfb.log" 2>&1 & pids+=($!)
# moto_server's own S3 app, served alone: moto_server's dispatcher guesses the service from the
# Authorization header and misroutes a signature version 2 header whose signature holds four slashes.
python3 -c "
from moto.moto_server.werkzeug_app import create_backend_app
from werkzeug.serving import run_simple
run_simple('127.0.0.1', $S3_PORT, create_backend_app('s3'), threaded=True)
" >"$work/moto.log" 2>&1 & pids+=($!)
tests/node_modules/.bin/azurite-blob --silent --location "$work/azurite" --blobHost 127.0.0.1 --blobPort "$AZURE_PORT" >"$work/azurite.log" 2>&1 & pids+=($!)

wait_port() {
	for _ in $(seq 1 100); do
		(exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
		sleep 0.2
	done
	echo "nothing listens on 127.0.0.1:$1" >&2
	return 1
}
wait_port "$S3_PORT"
wait_port "$AZURE_PORT"

dotnet test LormeMex.sln "$@"
