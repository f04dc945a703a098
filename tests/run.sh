#!/usr/bin/env bash
# The test command: installs what is missing (Mono, MariaDB) from Debian, starts a MariaDB
# server on this machine when none answers, creates the test database and user, and runs the
# tests. The tests read their connection string from BRARETEC_TEST_DB.
set -euo pipefail
cd "$(dirname "$0")/.."

missing=()
command -v mono >/dev/null || missing+=(mono-complete)
command -v mysqld >/dev/null || missing+=(mariadb-server)
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
fi

if ! mysqladmin ping --silent 2>/dev/null; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  mysqld_safe --user=mysql >/dev/null 2>&1 &
  for _ in $(seq 60); do mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
fi
mysql -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS braretec_test;
CREATE USER IF NOT EXISTS 'braretec'@'localhost' IDENTIFIED BY 'braretec';
CREATE USER IF NOT EXISTS 'braretec'@'127.0.0.1' IDENTIFIED BY 'braretec';
GRANT ALL ON braretec_test.* TO 'braretec'@'localhost';
GRANT ALL ON braretec_test.* TO 'braretec'@'127.0.0.1';
SQL

export BRARETEC_TEST_DB="${BRARETEC_TEST_DB:-Server=127.0.0.1;Port=3306;Database=braretec_test;User Id=braretec;Password=braretec}"
out=$(mktemp)
status=0
dotnet test tests/BRARETEC.Tests 2>&1 | tee "$out" || status=$?
summary=$(grep -Eo 'Failed: +[0-9]+, Passed: +[0-9]+' "$out" | tail -n 1 || true)
if [ -n "$summary" ]; then
  read -r failed passed <<<"$(echo "$summary" | grep -Eo '[0-9]+' | tr '\n' ' ')"
  echo "tests: $passed passed, $failed failed"
fi
exit $status
