#!/bin/sh
# Startet den Patcher unter Mono mit seinen Stand-ins: legt die Stand-in-Installation /tmp/renmenix an
# (bin/renmenix.exe, bin/tp20glof.dll, zusatz/patcher mit dem Patcher; keine Lizenzdatei bin/renmenix.dat),
# startet den Server-Stand-in als HTTP-Proxy und stellt den notepad-Stand-in in den PATH.
set -e
cd "$(dirname "$0")/.."
INST=/tmp/renmenix
mkdir -p "$INST/bin" "$INST/zusatz/patcher"
dotnet build src/Patcher.csproj -nologo -v q -o "$INST/zusatz/patcher"
[ -e "$INST/bin/renmenix.exe" ] || [ -e "$INST/bin/renmenixlock.exe" ] || cp stubs/installation/renmenix.exe "$INST/bin/"
mcs -nologo -target:library -out:"$INST/bin/tp20glof.dll" stubs/installation/tp20glof.cs
python3 -u stubs/server/server.py --data stubs/server --log "$INST/logservice.txt" > "$INST/server.out" &
SERVER=$!
trap 'kill $SERVER' EXIT
while ! grep -q PORT "$INST/server.out"; do sleep 0.2; done
export http_proxy="http://127.0.0.1:$(cut -d' ' -f2 "$INST/server.out")"
export MONO_IOMAP=all LANG=de_DE PATH="$PWD/stubs/notepad:$PATH"
cd "$INST/zusatz/patcher"
if [ -n "$DISPLAY" ]; then mono Patcher.exe "$@"; else xvfb-run -a mono Patcher.exe "$@"; fi
