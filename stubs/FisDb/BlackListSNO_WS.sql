-- params: @SNO
-- Stand-in for the product database's procedure BlackListSNO_WS: as BlackListSNO, but a row naming a
-- station (WS) blocks the unit only while it waits at that station.
select case when count(*) > 0 then '1' else '0' end as Status, ifnull(max(b.Reason), '') as Msg
from {db}..BLACKLIST_SNO b left join {db}..PRODUCT_STATUS s on s.SNO = b.SNO
where b.SNO = @SNO and (ifnull(b.WS, '') = '' or b.WS = s.WS)
