#!/usr/bin/env bash
# Installs Debian's PostgreSQL if it is missing, starts it on 127.0.0.1:5432, and creates the role
# and database that stubs/ZalratorApi/zalratorapi.json names (ConnectionStrings:Remote).
# --fresh drops the database first: the stand-in makes its schema only in a new database.
set -e
DB_USER="${ZALRATOR_DB_USER:-zalrator}"
DB_PASS="${ZALRATOR_DB_PASSWORD:-zalrator}"
DB_NAME="${ZALRATOR_DB_NAME:-zalrator}"

if ! command -v pg_ctlcluster >/dev/null || [ -z "$(ls /usr/lib/postgresql 2>/dev/null)" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
ver=$(ls /usr/lib/postgresql | sort -n | tail -1)
if ! pg_lsclusters -h | awk '{print $1" "$2}' | grep -q "^$ver main$"; then
  pg_createcluster "$ver" main >/dev/null
fi
pg_ctlcluster "$ver" main start 2>/dev/null || true
for _ in $(seq 1 30); do
  su postgres -c "psql -qtAc 'select 1'" >/dev/null 2>&1 && break
  sleep 1
done
su postgres -c "psql -qtAc \"select 1 from pg_roles where rolname='$DB_USER'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"create role $DB_USER login createdb password '$DB_PASS'\""
[ "$1" = --fresh ] && su postgres -c "psql -qc 'drop database if exists $DB_NAME with (force)'"
su postgres -c "psql -qtAc \"select 1 from pg_database where datname='$DB_NAME'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"create database $DB_NAME owner $DB_USER\""
# RemoteDbContext stores e-mail addresses as citext.
su postgres -c "psql -q -d $DB_NAME -c 'create extension if not exists citext'"
echo "PostgreSQL $ver up: database $DB_NAME, role $DB_USER on 127.0.0.1:5432"
