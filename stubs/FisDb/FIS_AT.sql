-- Stand-in schema of the FIS database FIS_AT (automated lines, SQLite).
CREATE TABLE PRODUCTION_LINE (IPSegment TEXT, PdLine TEXT, VenderID INTEGER, ProductID INTEGER, ProcessID INTEGER, MO INTEGER, WorkflowID INTEGER, Enable INTEGER);
CREATE TABLE VENDER (VenderID INTEGER, VenderLogID TEXT, VenderName TEXT);
CREATE TABLE WS_CONFIG (ComputerName TEXT, ProductID INTEGER, WS TEXT, IPSegment TEXT, ImplementID INTEGER, TestScheme TEXT, Enable INTEGER);
CREATE TABLE WS_Test_RetryCfg (ProductID INTEGER, WS TEXT, Test_RetryAttempts INTEGER);
