-- Stand-in schema of the FIS database fis_pub (fixture defect statistics, SQLite).
-- WelraNix_DefectStat: the statistics SP_mwm_DefectStat_WelraNix_InRealTime records.
CREATE TABLE WelraNix_DefectStat (ProductID INTEGER, WS TEXT COLLATE NOCASE, ImplementName TEXT COLLATE NOCASE, TestQty INTEGER, NgQty INTEGER, DefectRate TEXT, Cdt TEXT);
