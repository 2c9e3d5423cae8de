-- Stand-in for Amlib's libdb on PostgreSQL: the FIN_TRANS table with its non-unique
-- index on FIN_TRAN_NO, and the two Oracle dictionary views that FinTran queries,
-- built on the catalog of the current schema with upper-case names as Oracle keeps them.
Create Table FIN_TRANS (
    FIN_TRAN_NO numeric,
    FIN_DATE timestamp,
    FIN_DATE_MOD timestamp,
    FIN_PAID numeric,
    FIN_CR varchar(1),
    FIN_TYPE varchar(10),
    FIN_LOC varchar(10),
    FIN_COMMENTS varchar(255),
    FIN_OPER varchar(20),
    FIN_VALUE numeric,
    FIN_BOR varchar(20),
    FIN_NAME varchar(60),
    FIN_ITEM varchar(20),
    FIN_TITLE varchar(255),
    FIN_INV_DATE timestamp,
    FIN_INV_NO varchar(20),
    FIN_RECEIPT numeric
);

Create Index FIN_TRAN_NOX On FIN_TRANS (FIN_TRAN_NO);

Create View USER_INDEXES As
Select upper(i.relname) As INDEX_NAME, upper(t.relname) As TABLE_NAME
From pg_index x
Join pg_class i On i.oid = x.indexrelid
Join pg_class t On t.oid = x.indrelid
Where t.relnamespace = current_schema()::regnamespace;

Create View USER_IND_COLUMNS As
Select upper(i.relname) As INDEX_NAME, upper(t.relname) As TABLE_NAME, upper(a.attname) As COLUMN_NAME
From pg_index x
Join pg_class i On i.oid = x.indexrelid
Join pg_class t On t.oid = x.indrelid
Join pg_attribute a On a.attrelid = t.oid And a.attnum = Any (x.indkey)
Where t.relnamespace = current_schema()::regnamespace;
