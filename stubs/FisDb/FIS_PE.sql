-- Stand-in schema of the FIS database FIS_PE (fixture calibration, SQLite).
CREATE TABLE CAL_LOSS (ID INTEGER, ProductID INTEGER, WS TEXT COLLATE NOCASE, Implement TEXT COLLATE NOCASE, CDT TEXT);
