#!/usr/bin/env bash
# The SQL Server stand-in's database: starts this machine's PostgreSQL (installing Debian's
# postgresql where it is missing), makes the vmgold login and database anew, and loads the
# stand-in's T-SQL built-ins and db/VMGold.sql into it.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"

if ! command -v pg_lsclusters >/dev/null 2>&1; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
if [ -z "$(pg_lsclusters -h)" ]; then
	pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -n 1)" main
fi
read -r version cluster port status _ < <(pg_lsclusters -h | head -n 1)
[ "$status" = online ] || pg_ctlcluster "$version" "$cluster" start

as_postgres() { runuser -u postgres -- psql -p "$port" -v ON_ERROR_STOP=1 -q "$@"; }
as_postgres -c "DROP DATABASE IF EXISTS vmgold WITH (FORCE)"
as_postgres -c "DO \$\$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'vmgold') THEN CREATE ROLE vmgold LOGIN PASSWORD 'vmgold'; END IF; END \$\$"
as_postgres -c "CREATE DATABASE vmgold OWNER vmgold"
as_postgres -c "ALTER DATABASE vmgold SET search_path = dbo, public"
for file in "$here/tsql-builtins.sql" "$here/../db/VMGold.sql"; do
	PGPASSWORD=vmgold psql -h localhost -p "$port" -U vmgold -d vmgold -v ON_ERROR_STOP=1 -q -f "$file"
done
