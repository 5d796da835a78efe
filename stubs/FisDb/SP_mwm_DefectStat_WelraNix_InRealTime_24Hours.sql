-- params: @ProductID, @WS, @ImplementName
-- table {TestTable}: select p.DatabaseName || '..' || w.Test_TableName from fisdb..Product p, fisdb..wsfunc w where p.ProductID = @ProductID and w.WS = @WS
-- Stand-in of fis_pub's procedure: msg1 '0' with the fixture's tests in the station's test table in the last 24 hours:
-- their defect rate (msg3), count (msg4), NG count (msg5) and the warning rate (msg6, as in _DisplayDefect);
-- msg1 '1' with the reason in msg2 when there are none.
select case when count(*) = 0 then '1' else '0' end as msg1,
  case when count(*) = 0 then '治具' || @ImplementName || '在此站 24小時內沒有測試記錄' else '治具' || @ImplementName || ' 24小時內' || count(*) || '次測試' end as msg2,
  printf('%.2f%%', 100.0 * sum(1 - Pass) / count(*)) as msg3, count(*) as msg4, ifnull(sum(1 - Pass), 0) as msg5,
  ifnull((select KeyValue from fisdb..SYSPARAM where KeyWord = 'WELRANIX_DEFECT_WARNING'), '') as msg6
from {TestTable} where ImplementID = (select ImplementID from fisdb..PUB_IMPLEMENT where ImplementName = @ImplementName) and Cdt >= dateadd(hour, -24, getdate())
