#!/bin/sh
# Starts SkyPrintWin with a URL against the stand-ins: the Windows-API stand-in beside the exe (printer
# "LabelPrinter" = folder $WIN32_STUB_SPOOL_DIR/LabelPrinter, one file a print job) and the browser stand-in
# (callback URLs appended to $SKYPRINT_CALLBACK_LOG). Usage: stubs/start-skyprint.sh 'skyprint:///tpcl?data=...'
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
app=$root/SkyPrintWin/bin/Debug/net48
dotnet build -nologo -v q "$root/SkyPrintWin/SkyPrintWin.csproj"
bash "$root/stubs/win32/install.sh" "$app"
export WIN32_STUB_SPOOL_DIR="${WIN32_STUB_SPOOL_DIR:-${TMPDIR:-/tmp}/skyprint-spool}"
export SKYPRINT_CALLBACK_LOG="${SKYPRINT_CALLBACK_LOG:-$WIN32_STUB_SPOOL_DIR/callback.log}"
export PATH="$root/stubs/browser:$PATH"
mkdir -p "$WIN32_STUB_SPOOL_DIR/LabelPrinter"
# the printer is chosen in the window; the first start chooses the stand-in's
[ -f "$app/SkyPrintSetting.xml" ] || echo '<SettingData><DriverName>LabelPrinter</DriverName></SettingData>' > "$app/SkyPrintSetting.xml"
x=; [ -n "$DISPLAY" ] || x="xvfb-run -a"
exec $x mono "$app/SkyPrintWin.exe" "$@"
