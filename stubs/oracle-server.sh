#!/usr/bin/env bash
# Stand-in for the Oracle server: PostgreSQL 15 with orafce, holding db/schema.sql. Safe to run twice.
set -e
cd "$(dirname "$0")/.."
DS="${AUDIT_DATA_SOURCE:-localhost:5432/auditdb}"
HOSTPORT="${DS%%/*}"; DB="${DS#*/}"
PORT=5432; [[ "$HOSTPORT" == *:* ]] && PORT="${HOSTPORT#*:}"
USER_="${AUDIT_USER:-audit}"; PASS="${AUDIT_PASSWORD:-audit}"
if [ ! -f /usr/share/postgresql/15/extension/orafce.control ]; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql-15 postgresql-15-orafce
fi
pg_lsclusters -h | grep -q '^15 *main' || pg_createcluster 15 main -p "$PORT"
pg_ctlcluster 15 main start 2>/dev/null || true
for i in $(seq 1 30); do pg_isready -q -p "$PORT" && break; sleep 1; done
PSQL="runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -p $PORT"
$PSQL -tc "SELECT 1 FROM pg_roles WHERE rolname='$USER_'" | grep -q 1 ||
  $PSQL -c "CREATE ROLE \"$USER_\" LOGIN SUPERUSER PASSWORD '$PASS'"
$PSQL -tc "SELECT 1 FROM pg_database WHERE datname='$DB'" | grep -q 1 && $PSQL -c "DROP DATABASE \"$DB\" WITH (FORCE)"
$PSQL -c "CREATE DATABASE \"$DB\" OWNER \"$USER_\""
$PSQL -d "$DB" -c "CREATE EXTENSION orafce; ALTER DATABASE \"$DB\" SET search_path = public, oracle, pg_catalog"
PGPASSWORD="$PASS" psql -q -v ON_ERROR_STOP=1 -h localhost -p "$PORT" -U "$USER_" -d "$DB" -f db/schema.sql
echo "oracle stand-in ready: $DS"
