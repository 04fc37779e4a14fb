#!/bin/bash
# Starts the program on the stand-ins: the portal stand-in with its sample data on PORT (8080 by
# default), PortalUrl put into a fresh registry stand-in folder, and the Outlook stand-in loading
# the add-in. The portal stand-in stops when this script ends.
set -euo pipefail
cd "$(dirname "$0")"
PORT=${PORT:-8080}
dotnet build -v q Portal && dotnet build -v q Outlook
export REGISTRY_DIR=$(mktemp -d)
mkdir -p "$REGISTRY_DIR/HKEY_LOCAL_MACHINE/SOFTWARE/OutlookAddInForPortal"
printf "http://127.0.0.1:$PORT/" > "$REGISTRY_DIR/HKEY_LOCAL_MACHINE/SOFTWARE/OutlookAddInForPortal/PortalUrl"
mono Portal/bin/Debug/net48/Portal.exe "$PORT" Portal/sample.json &
trap 'kill $!; rm -rf "$REGISTRY_DIR"' EXIT
mono Outlook/bin/Debug/net48/Outlook.exe
