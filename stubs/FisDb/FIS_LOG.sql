-- Stand-in schema of the FIS database FIS_LOG (SQLite).
CREATE TABLE PUBDLL_LOG (SNO TEXT, ProductID TEXT, WS TEXT, TestResult TEXT, WnID TEXT, RevNo TEXT, Pdline TEXT, LoginID TEXT, IP TEXT, ComputerName TEXT, FunctionName TEXT, Remark TEXT, Cdt TEXT DEFAULT (strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')));
CREATE TABLE ATMOS_DATA (AREA_ID INTEGER, ATMOS_VALUE REAL, LoginID TEXT, ComputerName TEXT, Cdt TEXT);
CREATE TABLE MILOG_LOCALPATH (FileServer TEXT COLLATE NOCASE, LocalRoot TEXT COLLATE NOCASE);
