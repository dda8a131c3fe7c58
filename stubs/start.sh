#!/usr/bin/env bash
# Starts DongleMigration.exe on a fresh copy of the sample dongles (stubs/CodeMeter), against the
# gateway stand-in (stubs/Gateway) on http://localhost:PORT/. Run it on a display, or under
# xvfb-run -a. Usage: bash stubs/start.sh [PORT]
set -eu
cd "$(dirname "$0")/.."
port=${1:-8731}
dotnet build DongleMigration.sln -nologo -v q >/dev/null
exe=$PWD/src/DongleMigration/bin/Debug/net48/DongleMigration.exe

CODEMETER_CONTAINERS=$(mktemp --suffix=.xml)
export CODEMETER_CONTAINERS
cp stubs/CodeMeter/sample-dongles.xml "$CODEMETER_CONTAINERS"
echo "Dongle file: $CODEMETER_CONTAINERS"

# GatewayAddress is a user-scoped setting: under Mono it is read from this user.config only
# (<company>/<exe name>_Url_<SHA-1 of the exe's file URL>).
dir=$HOME/.local/share/torneTec/DongleMigration.exe_Url_$(printf 'file://%s' "$exe" | sha1sum | cut -c1-40)
mkdir -p "$dir"
cat > "$dir/user.config" <<CONFIG
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <userSettings>
    <DongleMigration.Properties.Settings>
      <setting name="GatewayAddress" serializeAs="String">
        <value>http://localhost:$port/</value>
      </setting>
    </DongleMigration.Properties.Settings>
  </userSettings>
</configuration>
CONFIG

mono stubs/Gateway/bin/Debug/net48/Gateway.exe "http://localhost:$port/" &
gateway=$!
trap 'kill $gateway' EXIT
mono "$exe"
