# Installe et démarre ce que BdManager utilise ici : PostgreSQL et son pilote ODBC (odbc),
# Mono, Xvfb. A lancer avec « . ./services.sh » (exporte DISPLAY) ; peut être relancé.

#Paquets Debian manquants
manquants=$(for p in mono-devel libmono-system-windows-forms4.0-cil unixodbc odbc-postgresql postgresql xvfb; do
	dpkg -s $p >/dev/null 2>&1 || echo $p; done)
if [ -n "$manquants" ]; then
	apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $manquants
fi

#PostgreSQL : le rôle pommes et les bases base1, base2
service postgresql start
until pg_isready -q -h localhost; do sleep 1; done
(cd / && su postgres -c "psql -q") <<'SQL'
SELECT 'CREATE ROLE pommes LOGIN PASSWORD ''pommes''' WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname='pommes')\gexec
SELECT 'CREATE DATABASE '||b||' OWNER pommes' FROM unnest(ARRAY['base1','base2']) b WHERE NOT EXISTS (SELECT 1 FROM pg_database WHERE datname=b)\gexec
SQL

#Ecran virtuel pour les MessageBox
pgrep -x Xvfb >/dev/null || { Xvfb :99 >/dev/null 2>&1 & sleep 1; }
export DISPLAY=:99
