-- params: @SNO
-- Stand-in for the product database's procedure BlackListSNO: status '1' and the reason when the unit is
-- on the black list (BLACKLIST_SNO), else '0'.
select case when count(*) > 0 then '1' else '0' end as Status, ifnull(max(Reason), '') as Msg
from {db}..BLACKLIST_SNO where SNO = @SNO
