#!/bin/sh
# Stand-in for the lobby's own executable in its install folder (Application.productName + the
# executable suffix); not the lobby. The updater and the new-game installer find the install
# folder by this file. Start the lobby with: dotnet run --project host
echo "stand-in for the lobby's executable; start the lobby with: dotnet run --project host" >&2
exit 1
