#!/usr/bin/env bash
# Installs what the tests need (Mono, MariaDB), starts MariaDB, loads the test data, builds the tool
# and runs the tests against the built exe.
set -euo pipefail
cd "$(dirname "$0")/.."

packages="mono-runtime libmono-system-data4.0-cil libmono-system-configuration4.0-cil
  libmono-system-transactions4.0-cil libmono-system-management4.0-cil libmono-system-drawing4.0-cil
  libmono-system-core4.0-cil libmono-system-xml4.0-cil mariadb-server mariadb-client"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi

if ! mysqladmin ping >/dev/null 2>&1; then
  service mariadb start
fi
mysql < tests/fixture.sql

dotnet build src/MySqlQueryTool
dotnet test tests/MySqlQueryTool.Tests
