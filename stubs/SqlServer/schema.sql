-- The tables of the system database stand-in (SolverenSystem), with the seed a first run needs: one client, one
-- role and the user "admin" with password "admin". The client is number 59, the one AddFolder writes. Run at every start of the server: what exists stays.
CREATE TABLE IF NOT EXISTS solveren_client (id serial PRIMARY KEY, name text NOT NULL);
CREATE TABLE IF NOT EXISTS solveren_role (id serial PRIMARY KEY, name text NOT NULL, securitylevel int NOT NULL);
CREATE TABLE IF NOT EXISTS solveren_user (
    id serial PRIMARY KEY, clientid int NOT NULL REFERENCES solveren_client (id), username text NOT NULL UNIQUE,
    aspnetuserid text, name text, email text, active int NOT NULL DEFAULT 1, rolesid int REFERENCES solveren_role (id),
    passwordhash text NOT NULL DEFAULT '', ignorelock int NOT NULL DEFAULT 0, mysmartscreenid int,
    categorycompany text, categorydepartment text, categoryother text);
CREATE TABLE IF NOT EXISTS solveren_group (
    id serial PRIMARY KEY, clientid int NOT NULL REFERENCES solveren_client (id), name text NOT NULL, description text,
    grouptype int NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS solveren_usergroup (userid int NOT NULL, groupid int NOT NULL, PRIMARY KEY (userid, groupid));
CREATE TABLE IF NOT EXISTS solveren_connectioncredential (
    id serial PRIMARY KEY, userid int NOT NULL, connectionname text NOT NULL, usernamecredential text,
    passwordcredential text, UNIQUE (userid, connectionname));
-- One row of settings per client.
CREATE TABLE IF NOT EXISTS solveren_setting (
    clientid int PRIMARY KEY, defaultsmartscreenid int NOT NULL DEFAULT 0, lantaliodblevel int NOT NULL DEFAULT 0,
    defaultconnectionid int, solverencloudimageuri text, solverencloudimageqs text, solverencloudimagecontenttype text,
    minpasswordlength int NOT NULL DEFAULT 0, fusionapikey text);
CREATE TABLE IF NOT EXISTS solveren_fusionlink (fusionintegrationid text PRIMARY KEY, link text NOT NULL);
CREATE TABLE IF NOT EXISTS solveren_version (versionid text NOT NULL);
CREATE TABLE IF NOT EXISTS solveren_license (computername text, customernumber text, customerpin text, key text);
CREATE TABLE IF NOT EXISTS solveren_document (
    id serial PRIMARY KEY, parentid int, published int NOT NULL DEFAULT 1, description text NOT NULL, status text NOT NULL,
    created timestamp NOT NULL DEFAULT localtimestamp, createdby text, clientid int, docbytes bytea);
CREATE TABLE IF NOT EXISTS solveren_documentfavorite (userid int NOT NULL, documentid int NOT NULL, PRIMARY KEY (userid, documentid));
CREATE TABLE IF NOT EXISTS solveren_accountingobject (
    id serial PRIMARY KEY, clientid int NOT NULL, dimid int NOT NULL, parentid int, description text, code text);
CREATE TABLE IF NOT EXISTS solveren_infoset (
    id serial PRIMARY KEY, clientid int NOT NULL, name text NOT NULL, description text, sql text, connectionname text);
CREATE TABLE IF NOT EXISTS solveren_inputtag (id serial PRIMARY KEY, name text NOT NULL UNIQUE, description text);
CREATE TABLE IF NOT EXISTS solveren_userinputtag (
    userid int NOT NULL, inputtag text NOT NULL, inputtagidx int NOT NULL DEFAULT 0, value text,
    PRIMARY KEY (userid, inputtag, inputtagidx));
-- The trace log tables keep SQL Server's column names, which SqlBulkCopy matches exactly.
CREATE TABLE IF NOT EXISTS solveren_tracelogrunning ("ID" serial PRIMARY KEY, "UserName" text, "Description" text, "LogDate" timestamp, "Source" text, "Severity" int);
CREATE TABLE IF NOT EXISTS solveren_tracelogdata ("ID" serial PRIMARY KEY, "UserName" text, "Description" text, "LogDate" timestamp, "Source" text, "Severity" int);
CREATE TABLE IF NOT EXISTS solveren_tracelogdebug ("ID" serial PRIMARY KEY, "UserName" text, "Description" text, "LogDate" timestamp, "Source" text, "Severity" int);
-- View Permissions (the groups that may use an info set) and the RDI jobs (a published report run on a schedule).
CREATE TABLE IF NOT EXISTS solveren_infosetgroup (infosetid int NOT NULL, groupid int NOT NULL, PRIMARY KEY (infosetid, groupid));
CREATE TABLE IF NOT EXISTS solveren_rdijob (
    id serial PRIMARY KEY, clientid int NOT NULL, name text NOT NULL, documentid int, schedule text, active int NOT NULL DEFAULT 1);
-- Dimensions (the objects hang on one each), and the groups that may see a document or folder and an accounting object.
CREATE TABLE IF NOT EXISTS solveren_dimension (id serial PRIMARY KEY, clientid int NOT NULL, name text NOT NULL);
CREATE TABLE IF NOT EXISTS solveren_documentgroup (documentid int NOT NULL, groupid int NOT NULL, PRIMARY KEY (documentid, groupid));
CREATE TABLE IF NOT EXISTS solveren_accountingobjectgroup (accobjid int NOT NULL, groupid int NOT NULL, PRIMARY KEY (accobjid, groupid));

-- The example's (README): a user-defined table type of SQL Server's schema dbo, for SolverenSinglePictureStore's
-- table-valued parameter (one varbinary column, the picture), and a table to store the pictures in.
CREATE SCHEMA IF NOT EXISTS dbo;
DO $$ BEGIN CREATE TYPE dbo.picturetable AS (picture bytea); EXCEPTION WHEN duplicate_object THEN NULL; END $$;
CREATE TABLE IF NOT EXISTS dbo.examplepicture (id serial PRIMARY KEY, picture bytea NOT NULL, storedby text);

INSERT INTO solveren_client (id, name) SELECT 59, 'Example client' WHERE NOT EXISTS (SELECT 1 FROM solveren_client);
INSERT INTO solveren_role (id, name, securitylevel) SELECT 1, 'Administrator', 100 WHERE NOT EXISTS (SELECT 1 FROM solveren_role);
INSERT INTO solveren_role (id, name, securitylevel) SELECT 2, 'User', 10 WHERE NOT EXISTS (SELECT 1 FROM solveren_role WHERE id = 2);
SELECT setval(pg_get_serial_sequence('solveren_client', 'id'), (SELECT max(id) FROM solveren_client));
SELECT setval(pg_get_serial_sequence('solveren_role', 'id'), (SELECT max(id) FROM solveren_role));
INSERT INTO solveren_user (clientid, username, name, email, active, rolesid, passwordhash)
    SELECT 59, 'admin', 'Administrator', 'admin@example.invalid', 1, 1,
        'AK19I2yIwTkwRvXSEqYvTeYCyedZmhBWVOASq1TQEDfPGRzqWzfqZErdkzyt4XVcQQ=='
    WHERE NOT EXISTS (SELECT 1 FROM solveren_user);
INSERT INTO solveren_setting (clientid) SELECT 59 WHERE NOT EXISTS (SELECT 1 FROM solveren_setting);
INSERT INTO solveren_version (versionid) SELECT '6.3.0.0' WHERE NOT EXISTS (SELECT 1 FROM solveren_version);
INSERT INTO solveren_document (parentid, published, description, status, createdby, clientid)
    SELECT NULL, 1, 'Documents', 'folder', 'admin', 59 WHERE NOT EXISTS (SELECT 1 FROM solveren_document);
