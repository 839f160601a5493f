#!/bin/sh
# Links a COM or USB device of the Windows-API stand-in to the printer stand-in: a pty at
# <device dir>/<NAME> (NAME as in \\.\NAME, the folder being $WIN32_STUB_DEVICE_DIR) whose bytes
# go to and come from the printer stand-in's TCP port. socat keeps the pty while the program
# opens and closes it; it ends when killed or when the printer stand-in closes the connection.
# Usage: ptylink.sh <device dir>/<NAME> <tcp port>
exec socat pty,link="$1",raw,echo=0 tcp:127.0.0.1:"$2"
