-- Stand-in schema of the FIS database fisdb (SQLite): the tables and columns the project uses.
CREATE TABLE wsfunc (WS TEXT, FunctionName TEXT, Description TEXT, Test_SPName TEXT, Test_TableName TEXT, ProcessID INTEGER);
CREATE TABLE Parts_wsfunc (WS TEXT, FunctionName TEXT, Test_TableName TEXT);
CREATE TABLE PUB_IMPLEMENT (ImplementID INTEGER, ImplementName TEXT);
CREATE TABLE Product (ProductID INTEGER, ProductName TEXT, DatabaseName TEXT, CustomerID INTEGER, TemplateID INTEGER);
CREATE TABLE SYSPARAM (KeyWord TEXT, KeyValue TEXT);
CREATE TABLE template (TemplateID INTEGER, ProductID INTEGER, WS TEXT COLLATE NOCASE, OKWS TEXT COLLATE NOCASE, NGWS TEXT COLLATE NOCASE, ListIndex INTEGER);
CREATE TABLE PRODUCT_CONFIG (ProductID INTEGER, ConfigType INTEGER);
CREATE TABLE INTERFACE_PRODUCT (ProductID INTEGER, WS TEXT COLLATE NOCASE, InterfaceID INTEGER);
CREATE TABLE INTERFACE_BASIC (InterfaceID INTEGER, InterfaceName TEXT, InterfaceTypeID INTEGER);
CREATE TABLE INTERFACE_TYPE (InterfaceTypeID INTEGER, InterfaceTypeName TEXT);
CREATE TABLE RANGE_PRODUCT (ProductID INTEGER, RangeID INTEGER, StageID INTEGER, Interface_Write TEXT);
CREATE TABLE RANGE_BASIC (RangeID INTEGER, RangeName TEXT);
CREATE TABLE PROCESS_INFO (ProcessID INTEGER);
-- the number allocator's (AllocateNumberN stand-in) ranges (12 hex digits; MAC ranges per interface type 0 = PT order, 1 = other),
-- the numbers it gave (unit and rule), and the customer SN codes per model
CREATE TABLE NUMBER_RANGE (RangeID INTEGER, ProductID INTEGER, NumberType TEXT COLLATE NOCASE, InterfaceType INTEGER, StartNo TEXT, EndNo TEXT);
CREATE TABLE NUMBER_ALLOCATED (ProductID INTEGER, NumberType TEXT COLLATE NOCASE, RangeID INTEGER, Number TEXT COLLATE NOCASE, SNO TEXT COLLATE NOCASE, Rule TEXT, LoginID TEXT, PdLine TEXT, Cdt TEXT);
CREATE TABLE CSN_CODE (ProductID INTEGER, ModelID INTEGER, CustomerIdCode TEXT, ProductIdCode TEXT, SiteCode TEXT);
CREATE TABLE PART_LOTS_TYPE_PRODUCT (ProductID INTEGER, PartType INTEGER);
CREATE TABLE PART_LOTS_TYPE_BASIC (PartType INTEGER, PartName TEXT);
CREATE TABLE LotNum_basic (ProductID INTEGER, LotNum TEXT COLLATE NOCASE, Depart TEXT COLLATE NOCASE, CDT TEXT DEFAULT (strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')));
CREATE TABLE LotNum_Setting (ProductID INTEGER, LotQty INTEGER, SampleQty INTEGER, AQLID INTEGER, LevelID INTEGER);
CREATE TABLE pdline (PDLineCode TEXT COLLATE NOCASE);
CREATE TABLE USER_LIMIT (LoginID TEXT COLLATE NOCASE, LimitCode TEXT COLLATE NOCASE, Enabled INTEGER);
-- defect names and their codes, the code ranges new codes are allocated from (UseFlag 1 = used up), the code suffixes, SMT defect codes
CREATE TABLE Defect (DefectCode TEXT COLLATE NOCASE, DefectName TEXT COLLATE NOCASE, DefectType INTEGER, DefectClass INTEGER, ListSATest INTEGER, ListFATest INTEGER, DefectRepairType INTEGER, Deleted INTEGER DEFAULT 0, ProcessID INTEGER, ProductID INTEGER, WS TEXT COLLATE NOCASE);
CREATE TABLE DEFECT_RANGE (DefectCodeBeg TEXT COLLATE NOCASE, DefectCodeEnd TEXT COLLATE NOCASE, Deleted INTEGER DEFAULT 0, UseFlag INTEGER DEFAULT 0);
CREATE TABLE DEFECT_SUFFIX (CodeSuffix TEXT COLLATE NOCASE);
CREATE TABLE SMT_DefectCode (ID INTEGER, Code TEXT, ChiDesc TEXT);
