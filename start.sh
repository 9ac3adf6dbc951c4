#!/bin/sh
# Starts ECU Logger under Mono: installs the registry settings an installation leaves (kept where
# they exist) and the stand-ins of stubs/ (explorer.exe on PATH, ECU_IMAGE for the ECU stand-in).
cd "$(dirname "$0")"
mkdir -p ~/.mono/registry /etc/mono/registry
cp -rn settings/registry/CurrentUser ~/.mono/registry/
cp -rn settings/registry/LocalMachine /etc/mono/registry/
export PATH="$PWD/stubs:$PATH" ECU_IMAGE="${ECU_IMAGE-$PWD/examples/example-ecu.img}" MONO_IOMAP=all
exec mono bin/Debug/net48/ECULogger.exe "$@"
