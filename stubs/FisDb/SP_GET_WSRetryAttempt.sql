-- params: @SNO, @templateid, @WS, @RetryAttempt
-- Stand-in for the product database's procedure SP_GET_WSRetryAttempt (automated lines): @RetryAttempt is 1 when the
-- line's template @templateid sends a unit that fails at @WS back to @WS (it is retested, not repaired), else 0.
select case when exists (select 1 from fisdb..template where TemplateID = @templateid and WS = @WS and NGWS = @WS) then 1 else 0 end as RetryAttempt
