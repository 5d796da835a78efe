-- params: @SNO, @Result, @WS, @LoginID, @ComputerName
-- Stand-in for the product database's procedure sp_action_check: moves the unit on by the template of the
-- product (fisdb..Product whose DatabaseName is this database): OK to the OKWS of the row for the unit's
-- current station, NG to its NGWS when the template gives one; otherwise the unit stays.
update {db}..PRODUCT_STATUS set Udt = getdate(), WS = ifnull((select case when upper(@Result) = 'OK' then nullif(t.OKWS, '') else nullif(t.NGWS, '') end
    from fisdb..template t join fisdb..Product p on p.TemplateID = t.TemplateID
    where p.DatabaseName = '{db}' COLLATE NOCASE and t.WS = PRODUCT_STATUS.WS limit 1), WS)
where SNO = @SNO
