-- params: @ProductID, @WS, @ImplementName, @calWeiShuFlag
-- Stand-in of fis_pub's procedure: records the defect rate of the fixture's last 100 tests at the station.
-- A @calWeiShuFlag of 1 always records; otherwise only when the fixture was tested after its last record.
insert into {db}..WelraNix_DefectStat (ProductID, WS, ImplementName, TestQty, NgQty, DefectRate, Cdt)
select * from (
  select @ProductID, @WS, @ImplementName, count(*) as TestQty, sum(1 - Pass), printf('%.2f%%', 100.0 * sum(1 - Pass) / count(*)), getdate()
  from (select Pass from {db}..WelraNix_TestData where ProductID = @ProductID and WS = @WS and ImplementName = @ImplementName order by Cdt desc limit 100)
) where TestQty > 0 and (@calWeiShuFlag = 1 or not exists (select 1 from {db}..WelraNix_DefectStat s where s.ProductID = @ProductID and s.WS = @WS and s.ImplementName = @ImplementName
  and s.Cdt >= (select max(Cdt) from {db}..WelraNix_TestData t where t.ProductID = @ProductID and t.WS = @WS and t.ImplementName = @ImplementName)))
