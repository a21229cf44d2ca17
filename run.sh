#!/usr/bin/env bash
# Sets up MariaDB and the stand-ins, loads the databases, builds, then runs the tests or the example.
#   ./run.sh test      build and run the tests
#   ./run.sh example   build and run the example
set -euo pipefail
cd "$(dirname "$0")"
what="${1:-test}"

if ! command -v mono >/dev/null || ! command -v mariadbd >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mariadb-server
fi
if ! mysqladmin ping >/dev/null 2>&1; then
  service mariadb start
fi

mysql <<'SQL'
DROP DATABASE IF EXISTS Vault; DROP DATABASE IF EXISTS LoyaltyHQ; DROP DATABASE IF EXISTS PointBank;
CREATE DATABASE Vault; CREATE DATABASE LoyaltyHQ; CREATE DATABASE PointBank;
CREATE USER IF NOT EXISTS 'loyalty'@'localhost' IDENTIFIED BY 'loyalty';
CREATE USER IF NOT EXISTS 'loyalty'@'127.0.0.1' IDENTIFIED BY 'loyalty';
GRANT ALL ON Vault.* TO 'loyalty'@'localhost'; GRANT ALL ON LoyaltyHQ.* TO 'loyalty'@'localhost';
GRANT ALL ON PointBank.* TO 'loyalty'@'localhost'; GRANT ALL ON Vault.* TO 'loyalty'@'127.0.0.1';
GRANT ALL ON LoyaltyHQ.* TO 'loyalty'@'127.0.0.1'; GRANT ALL ON PointBank.* TO 'loyalty'@'127.0.0.1';
SQL
mysql Vault < stubs/Obvifen.MLM.Vault/Vault.sql
mysql PointBank < stubs/PointBank/PointBank.sql
mysql Vault < src/Obvifen.Loyalty.Core.Business/Database/Loyalty.sql
mysql Vault < examples/SampleData.sql

dotnet build Loyalty.sln -nologo -v q

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
start() { # port, log name, command...
  local port=$1 log=$2; shift 2
  if ! listening "$port"; then
    nohup "$@" > "/tmp/loyalty-$log.log" 2>&1 &
    for _ in $(seq 60); do listening "$port" && return; sleep 1; done
    echo "$log did not start:"; cat "/tmp/loyalty-$log.log"; exit 1
  fi
}
start 1433 sqlserver dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 1433
start 8733 pointbank mono stubs/PointBank/bin/Debug/net48/PointBank.exe 8733

case "$what" in
  test) dotnet test tests/Loyalty.Tests.csproj --no-build -nologo ;;
  example) mono examples/bin/Debug/net48/Example.exe ;;
  *) echo "usage: ./run.sh test|example"; exit 2 ;;
esac
