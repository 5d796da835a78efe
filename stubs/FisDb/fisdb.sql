-- Stand-in schema of the FIS database fisdb (SQLite): the tables and columns the project uses.
CREATE TABLE wsfunc (WS TEXT, FunctionName TEXT, Description TEXT, Test_SPName TEXT, Test_TableName TEXT, ProcessID INTEGER);
CREATE TABLE Parts_wsfunc (WS TEXT, FunctionName TEXT, Test_TableName TEXT);
CREATE TABLE PUB_IMPLEMENT (ImplementID INTEGER, ImplementName TEXT);
CREATE TABLE Product (ProductID INTEGER, ProductName TEXT, DatabaseName TEXT, CustomerID INTEGER, TemplateID INTEGER);
CREATE TABLE SYSPARAM (KeyWord TEXT, KeyValue TEXT);
CREATE TABLE template (TemplateID INTEGER, ProductID INTEGER, WS TEXT COLLATE NOCASE, OKWS TEXT COLLATE NOCASE, NGWS TEXT COLLATE NOCASE, ListIndex INTEGER);
