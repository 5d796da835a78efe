-- params: @Input
-- Stand-in for the product database's procedure SPxnx_Check_Input: which kind of label the input is,
-- by the column that holds it (TConst.TYPE_*: 1 SNO, 2 PSID, 7 CustomerSN, 9 IMEI, 13 MAC, 19 IMEI2,
-- 21 PID, 35 CATCustomerSN), 0 when none does. A PSID label is one character before the 9-character PSID.
SELECT CASE
  WHEN EXISTS (SELECT 1 FROM {db}..PRODUCT_STATUS WHERE SNO = @Input) THEN 1
  WHEN EXISTS (SELECT 1 FROM {db}..PSID WHERE PSID = substr(@Input, 2, 9)) THEN 2
  WHEN EXISTS (SELECT 1 FROM {db}..PSID WHERE CustomerSN = @Input) THEN 7
  WHEN EXISTS (SELECT 1 FROM {db}..PSID WHERE IMEI = @Input) THEN 9
  WHEN EXISTS (SELECT 1 FROM {db}..PSID WHERE MAC = @Input) THEN 13
  WHEN EXISTS (SELECT 1 FROM {db}..PSID WHERE IMEI2 = @Input) THEN 19
  WHEN EXISTS (SELECT 1 FROM {db}..PSID WHERE PID = @Input) THEN 21
  WHEN EXISTS (SELECT 1 FROM {db}..PSID WHERE CATCustomerSN = @Input) THEN 35
  ELSE 0 END AS InputType;
