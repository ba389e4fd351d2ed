#!/bin/sh
# Stand-in for the installer program the lobby runs on a game's install file (aa.a.ty(), given
# aa.a.tz() followed by the file); not the real thing. It installs nothing: it records each
# command line it is given in installer.log in the folder it runs in.
echo "$*" >> installer.log
