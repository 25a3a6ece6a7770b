# Installe et démarre ce que BdManager utilise ici : PostgreSQL et son pilote ODBC (odbc),
# le stand-in SQL Server de stubs/SqlServer (sql), Mono, Xvfb. A lancer avec « . ./services.sh »
# (exporte DISPLAY) ; peut être relancé.

#Paquets Debian manquants
manquants=$(for p in mono-devel libmono-system-windows-forms4.0-cil unixodbc odbc-postgresql postgresql xvfb; do
	dpkg -s $p >/dev/null 2>&1 || echo $p; done)
if [ -n "$manquants" ]; then
	apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $manquants
fi

#PostgreSQL : le rôle pommes et les bases base1, base2
#Un arrêt brutal laisse le verrou de socket ; le PID qu'il nomme peut encore exister (zombie, PID repris)
pg_isready -q -h localhost || rm -f /var/run/postgresql/.s.PGSQL.5432.lock
service postgresql start
for i in $(seq 60); do pg_isready -q -h localhost && break; sleep 1; done
(cd / && su postgres -c "psql -q") <<'SQL'
SELECT 'CREATE ROLE pommes LOGIN PASSWORD ''pommes''' WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname='pommes')\gexec
SELECT 'CREATE DATABASE '||b||' OWNER pommes' FROM unnest(ARRAY['base1','base2']) b WHERE NOT EXISTS (SELECT 1 FROM pg_database WHERE datname=b)\gexec
SQL

#Stand-in SQL Server sur le port 1433 : bases base1, base2 dans /tmp/sqlserver
mkdir -p /tmp/sqlserver && touch /tmp/sqlserver/base1.db /tmp/sqlserver/base2.db
pkill -f SqlServer.exe
dotnet build -nologo -v q stubs/SqlServer >/dev/null &&
	{ mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe 1433 /tmp/sqlserver >/dev/null 2>&1 & }
for i in $(seq 50); do (echo >/dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.2; done

#Ecran virtuel pour les MessageBox (même cas de verrou laissé)
pgrep -x -r R,S,D Xvfb >/dev/null || { rm -f /tmp/.X99-lock; Xvfb :99 >/dev/null 2>&1 & sleep 1; }
export DISPLAY=:99
