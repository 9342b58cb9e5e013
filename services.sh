#!/usr/bin/env bash
# Installs the Debian packages that the README's commands need, then starts, where they are not
# running yet, MariaDB on 127.0.0.1:13306 (data in .run/mariadb) with the database and the account
# that src/CyraLix/App.config names, and the mail stand-in on 127.0.0.1:18025 (mails in .run/outbox).
set -e
cd "$(dirname "$0")"
run=$PWD/.run
sock=$run/mariadb.sock
missing=""
for package in mono-complete mariadb-server xvfb datefudge; do
    dpkg -s $package >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
mkdir -p "$run/outbox"

if ! mariadb-admin --socket="$sock" ping >/dev/null 2>&1; then
    [ -d "$run/mariadb/mysql" ] || mariadb-install-db --user=root --datadir="$run/mariadb" >"$run/mariadb-install.log" 2>&1
    setsid mariadbd --user=root --datadir="$run/mariadb" --socket="$sock" --pid-file="$run/mariadb.pid" \
        --bind-address=127.0.0.1 --port=13306 --skip-name-resolve --log-error="$run/mariadb.log" </dev/null >/dev/null 2>&1 &
    for i in $(seq 60); do mariadb-admin --socket="$sock" ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb --socket="$sock" <src/schema.sql
mariadb --socket="$sock" -e "CREATE USER IF NOT EXISTS 'cyralix'@'%' IDENTIFIED BY 'cyralix';
    GRANT ALL ON quaravio_courier.* TO 'cyralix'@'%';"

if ! (exec 3<>/dev/tcp/127.0.0.1/18025) 2>/dev/null; then
    setsid python3 stubs/mail_webservice.py "$run/outbox" 18025 >"$run/mail_webservice.log" 2>&1 </dev/null &
    for i in $(seq 20); do (exec 3<>/dev/tcp/127.0.0.1/18025) 2>/dev/null && break; sleep 0.5; done
fi
