-- params: @SNO, @WS, @ProductID
-- Stand-in for the product database's procedure PARTS_SP_Check_Ws: may the part (PARTS_Product_Status) enter station @WS?
-- msg1 '0' when the unit waits at @WS; '1' unknown SNO; '2' the unit waits at another station (msg2 says which).
select case when s.SNO is null then '1' when s.WS = @WS then '0' else '2' end as msg1,
    case when s.SNO is null then 'SNO不存在！' when s.WS = @WS then '' else '站別錯誤！當前站別:' || ifnull(s.WS, '') || '，不能投入' || @WS || '站' end as msg2
from (select 1) x left join {db}..PARTS_Product_Status s on s.SNO = @SNO
