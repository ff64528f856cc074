#!/bin/bash
# Creates the Elster send list's database on the local MariaDB (which stands in for SQL Server, see stubs/SqlServer):
# writes the server config, (re)starts MariaDB, creates the database and its user and loads schema.sql.
# Usage (as root): create-database.sh [--fresh]      --fresh drops the database first.
# Environment: ELROVIA_DB_USER, ELROVIA_DB_PASSWORD, ELROVIA_DB_NAME (each defaults to elster), ELROVIA_MARIADB_PORT (3306).
set -e
cd "$(dirname "$0")"
user=${ELROVIA_DB_USER:-elster}
password=${ELROVIA_DB_PASSWORD:-elster}
db=${ELROVIA_DB_NAME:-elster}
conf=/etc/mysql/mariadb.conf.d/90-elrovia.cnf
config="[mysqld]
sql_mode = MSSQL
lower_case_table_names = 1
bind-address = 127.0.0.1
port = ${ELROVIA_MARIADB_PORT:-3306}"

if [ "$(cat $conf 2>/dev/null)" != "$config" ]; then
    echo "$config" > $conf
    changed=1
fi
if mariadb-admin ping > /dev/null 2>&1; then
    [ -z "$changed" ] || service mariadb restart
else
    # no systemd here: the init script, or the server's own wrapper in the background
    service mariadb start || (mysqld_safe > /dev/null 2>&1 &)
fi
for i in $(seq 60); do
    mariadb-admin ping > /dev/null 2>&1 && break
    sleep 0.5
done

mariadb -uroot <<SQL
$([ "$1" = --fresh ] && echo "DROP DATABASE IF EXISTS \`$db\`;")
CREATE DATABASE IF NOT EXISTS \`$db\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS '$user'@'localhost' IDENTIFIED BY '$password';
CREATE USER IF NOT EXISTS '$user'@'127.0.0.1' IDENTIFIED BY '$password';
GRANT ALL ON \`$db\`.* TO '$user'@'localhost', '$user'@'127.0.0.1';
SQL
mariadb -uroot "$db" < schema.sql
echo "MariaDB database '$db' ready for user '$user'."
