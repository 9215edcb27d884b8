-- The example database of the README: a few customers with their sales, and a budget table that
-- Store Data fills. Run as the PostgreSQL superuser: psql -f examples/example.sql
DROP DATABASE IF EXISTS lantalio_example;
DROP ROLE IF EXISTS lantalio;
CREATE ROLE lantalio LOGIN PASSWORD 'lantalio';
CREATE DATABASE lantalio_example OWNER lantalio;
\connect lantalio_example
SET ROLE lantalio;

CREATE TABLE customers (id integer PRIMARY KEY, name text NOT NULL, city text NOT NULL);
CREATE TABLE sales (customer_id integer REFERENCES customers (id), month integer, amount numeric(12, 2));
CREATE TABLE budget (account text, amount numeric(12, 2));

INSERT INTO customers VALUES (1, 'Nordic Boats', 'Oslo'), (2, 'Fjord Foods', 'Bergen'), (3, 'Arctic Air', 'Tromso');
INSERT INTO sales VALUES (1, 1, 1200.50), (1, 2, 980.00), (2, 1, 450.25), (3, 2, 2200.00);

-- For the load functions of sheet Loads (README): a picture for SolverenSinglePictureLoad (a 1x1 PNG) and the
-- links of SolverenHyperlink.
CREATE TABLE pictures (id integer PRIMARY KEY, image bytea);
CREATE TABLE links (id integer PRIMARY KEY, url text, title text);
INSERT INTO pictures VALUES (1, decode('iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAQAAAC1HAwCAAAAC0lEQVR42mNkYAAAAAYAAjCB0C8AAAAASUVORK5CYII=', 'base64'));
INSERT INTO links VALUES (1, 'https://www.postgresql.org', 'PostgreSQL'), (2, 'https://www.mono-project.com', 'Mono');

-- The sheet Store (the store and import functions): plan for the matrix import and store (one scenario each),
-- prices for the column import and store, visits for the row import and store, staff for the record import, the
-- list store and the single-record import; picture 2 (the same image as picture 1) for the picture load and delete.
CREATE TABLE plan (scenario text, region text, month integer, amount numeric(12, 2));
CREATE TABLE prices (product text, price numeric(12, 2), stock integer);
CREATE TABLE visits (month integer, visitors integer, orders integer);
CREATE TABLE staff (id integer, name text, city text);
INSERT INTO pictures SELECT 2, image FROM pictures WHERE id = 1;
