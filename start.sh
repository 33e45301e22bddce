#!/usr/bin/env bash
# Builds Quavoto, starts the web API stand-in (stubs/server.py) when none answers, points the program at
# it through its stored webDomain registry value, and runs it under Mono.
set -e
cd "$(dirname "$0")"
host="${QUAVOTO_API_HOST:-127.0.0.1}" port="${QUAVOTO_API_PORT:-8000}"
dotnet build -c Release src/Quavoto > /dev/null
if ! (exec 3<> "/dev/tcp/$host/$port") 2> /dev/null; then
    python3 stubs/server.py "$port" "$host" &
    trap "kill $!" EXIT
    sleep 1
fi
csharp -e "Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"Software\\Quavoto\\UserData\").SetValue(\"webDomain\", \"http://$host:$port\");"
mono src/Quavoto/bin/Release/net48/Quavoto.exe
