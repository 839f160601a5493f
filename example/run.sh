#!/usr/bin/env bash
# Runs the example against the printer stand-in on TCP port 9100 (or $1) and shows what the
# printer received. The example's label, .ini, bitmap and data file are in example/label.
set -eu
cd "$(dirname "$0")/.."
port=${1:-9100}
dotnet build -v q -nologo example/Example.csproj
dotnet build -v q -nologo stubs/printer/PrinterStandIn.csproj
out=example/bin/Debug/net48
sh stubs/win32/install.sh $out
log=$(mktemp)
mono stubs/printer/bin/Debug/net48/PrinterStandIn.exe "$port" "$log" 00 120 & printer=$!
trap 'kill $printer 2>/dev/null; rm -f "$log"' EXIT
sleep 1
rc=0
xvfb-run -a mono $out/BCPExample.exe "TCP://127.0.0.1:$port" B-EX4 $out/label/sample.lfm $out/label/sample.ini $out/label/data.csv || rc=$?
echo "--- printer stand-in received:"
tr '\033\000' '^\n' < "$log" | grep -v '^$'
exit $rc
