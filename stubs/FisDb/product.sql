-- Stand-in schema of a product database (its name is the ProductDB of Param.tmp; SQLite).
CREATE TABLE SYSPARAM (KeyWord TEXT, KeyValue TEXT);
CREATE TABLE EventLog (Class TEXT, Event TEXT, Comment TEXT, LoginID TEXT, IP TEXT, Cdt TEXT);
