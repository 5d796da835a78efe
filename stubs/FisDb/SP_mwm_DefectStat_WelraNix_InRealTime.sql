-- params: @ProductID, @WS, @ImplementName, @calWeiShuFlag
-- table {TestTable}: select p.DatabaseName || '..' || w.Test_TableName from fisdb..Product p, fisdb..wsfunc w where p.ProductID = @ProductID and w.WS = @WS
-- Stand-in of fis_pub's procedure: records the defect rate of the fixture's last 100 tests in the station's test table.
-- A @calWeiShuFlag of 1 always records; otherwise only when the fixture was tested after its last record.
insert into {db}..WelraNix_DefectStat (ProductID, WS, ImplementName, TestQty, NgQty, DefectRate, Cdt)
select * from (
  select @ProductID, @WS, @ImplementName, count(*) as TestQty, sum(1 - Pass), printf('%.2f%%', 100.0 * sum(1 - Pass) / count(*)), getdate()
  from (select Pass from {TestTable} where ImplementID = (select ImplementID from fisdb..PUB_IMPLEMENT where ImplementName = @ImplementName) order by Cdt desc limit 100)
) where TestQty > 0 and (@calWeiShuFlag = 1 or not exists (select 1 from {db}..WelraNix_DefectStat s where s.ProductID = @ProductID and s.WS = @WS and s.ImplementName = @ImplementName
  and s.Cdt >= (select max(Cdt) from {TestTable} where ImplementID = (select ImplementID from fisdb..PUB_IMPLEMENT where ImplementName = @ImplementName))))
