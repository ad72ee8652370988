#!/usr/bin/env bash
# Builds, starts the trailer site's stand-in and the example host with http_proxy pointing at it,
# and stops the stand-in when the example ends. NO_SITE=1 leaves the site unreachable.
set -e
cd "$(dirname "$0")"
dotnet build example/Example.csproj -nologo -v q >&2
dotnet build stubs/Gametrailers/GametrailersSite.csproj -nologo -v q >&2
port=${SITE_PORT:-18089}
if [ -z "$NO_SITE" ]; then
    mono stubs/Gametrailers/bin/Debug/net48/GametrailersSite.exe "$port" &
    site=$!
    trap 'kill $site 2>/dev/null' EXIT
    until (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; do sleep 0.2; done
fi
http_proxy=http://127.0.0.1:$port mono example/bin/Debug/net48/Example.exe
