-- The tables of the system database stand-in, with the seed a first run needs. Run at every start: what exists
-- stays.
CREATE TABLE IF NOT EXISTS solveren_version (versionid text);
