-- params: @SNO, @templateid, @WS, @RetryAttempt
-- Stand-in for the product database's procedure SP_GET_WSRetryAttempt: its output @RetryAttempt (the last select) is 1
-- when the workflow template @templateid sends a unit failing at @WS back to @WS for a retest and the unit's retest rows
-- at @WS hold none routed on yet (TestFlag 0), otherwise 0.
select case when exists (select 1 from fisdb..template t where t.TemplateID = @templateid and t.WS = @WS and t.NGWS = @WS)
    and not exists (select 1 from {db}..DEFECT_RETEST_RATE r where r.SNO = @SNO and r.WS = @WS and r.TestFlag = 0) then 1 else 0 end as RetryAttempt
