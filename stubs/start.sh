#!/usr/bin/env bash
# Builds the program and the stand-ins, then starts socat (the cable), the stand-in device
# (DeviceStub.exe, given this script's arguments as register values) and the program with
# the port shim. Port: $PORT, default /dev/ttyUSB0. With --build it only builds.
set -e
cd "$(dirname "$0")/.."
dotnet build src/Allebex.csproj -nologo -v q
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/ptyshim.so stubs/ptyshim.c -ldl
mcs -out:stubs/bin/DeviceStub.exe stubs/DeviceStub.cs src/Modbus.cs
[ "$1" = --build ] && exit 0

port=${PORT:-/dev/ttyUSB0}
device_end=$(mktemp -u /tmp/allebex-device.XXXXXX)
socat pty,raw,echo=0,link="$port" pty,raw,echo=0,link="$device_end" &
socat_pid=$!
trap 'kill $device_pid $socat_pid 2>/dev/null' EXIT
while [ ! -e "$device_end" ]; do sleep 0.1; done
mono stubs/bin/DeviceStub.exe "$device_end" "$@" &
device_pid=$!

display=
[ -z "$DISPLAY" ] && display="xvfb-run -a"
LD_PRELOAD="$PWD/stubs/bin/ptyshim.so" $display mono src/bin/Debug/net48/Allebex.exe
