#!/bin/sh
# Puts the Windows-API stand-in beside the component in <dir> (a test or run folder): builds
# win32.c into <dir>/libwinspool.drv.so and writes the component's .dll.config, which maps
# kernel32.dll and winspool.drv to it by its full path (so that it is found from a shadow copy
# of the assembly too, as the test runner makes). It builds btserial.c into <dir>/libbtserial.so
# as well, the Bluetooth serial device stand-in that a run loads with LD_PRELOAD.
# Usage: install.sh <dir>
set -e
lib="$(cd "$1" && pwd)/libwinspool.drv.so"
gcc -shared -fPIC -O2 -o "$lib" "$(dirname "$0")/win32.c"
gcc -shared -fPIC -O2 -o "$1/libbtserial.so" "$(dirname "$0")/btserial.c" -ldl
cat > "$1/ZALDEFEN.BCP.Windows.Components.dll.config" <<XML
<configuration>
	<dllmap dll="kernel32.dll" target="$lib" os="!windows"/>
	<dllmap dll="winspool.drv" target="$lib" os="!windows"/>
</configuration>
XML
