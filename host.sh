#!/bin/bash
# Sets up the 32-bit Mono host in .host/ (armhf on arm64, i386 on amd64) from Debian's packages,
# builds the projects and runs them in that host. Safe to run again.
#   bash host.sh test              builds and runs every test
#   bash host.sh example [HWND]    builds and runs the example
set -e
cd "$(dirname "$0")"
DIR=$PWD/.host
# PATCH: file offset, old bytes, new bytes of the mono-sgen fix below.
case "$(dpkg --print-architecture)" in
  arm64) H=armhf CCPKG=gcc-arm-linux-gnueabihf PATCH='1455130 0649 \xf5\xe7' ;;
  amd64) H=i386 CCPKG=gcc-i686-linux-gnu PATCH='2102996 508d \xeb\xe4' ;;
  *) echo "host.sh: no 32-bit host for $(dpkg --print-architecture)"; exit 1 ;;
esac
export DEBIAN_FRONTEND=noninteractive
if [ ! -f "$DIR/config" ]; then
  dpkg --add-architecture $H
  apt-get update -q
  apt-get install -y -q mono-devel $CCPKG libc6:$H libgssapi-krb5-2:$H zlib1g:$H
  rm -rf "$DIR" && mkdir -p "$DIR/deb"
  (cd "$DIR/deb" && apt-get download mono-runtime-sgen:$H mono-runtime-common:$H && for d in *.deb; do dpkg -x "$d" "$DIR"; done)
  # Debian's Mono 6.8 aborts (collect_type_images, metadata.c:3035) on a pointer to a function
  # pointer, as in delegate*<void>*: its FNPTR case is made to return, as the other cases do.
  read -r OFFSET OLD NEW <<< "$PATCH"
  [ "$(od -An -tx1 -j "$OFFSET" -N 2 "$DIR/usr/bin/mono-sgen" | tr -d ' ')" = "$OLD" ] || { echo "host.sh: unexpected mono-sgen"; exit 1; }
  printf "$NEW" | dd of="$DIR/usr/bin/mono-sgen" bs=1 seek="$OFFSET" conv=notrunc status=none
  sed "s#\$mono_libdir#$DIR/usr/lib#g" /etc/mono/config > "$DIR/config.new"
  mv "$DIR/config.new" "$DIR/config"
fi
MONO="$DIR/usr/bin/mono-sgen --config $DIR/config"
case "$1" in
  test)
    dotnet build tests/Tests.csproj -c Release -nologo -v q
    $MONO ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
      tests/bin/Release/net48/Tests.dll -parallel none -noshadow ;;
  example)
    dotnet build example/Example.csproj -c Release -nologo -v q
    shift; $MONO example/bin/Release/net48/Example.exe "$@" ;;
esac
