-- params: @SNO, @Result, @WS, @LoginID, @ComputerName
-- Stand-in for the product database's procedure PARTS_SP_Action_Check: moves the part (PARTS_Product_Status) on by the template of the
-- product (fisdb..Product whose DatabaseName is this database): OK to the OKWS of the row for the unit's
-- current station, NG to its NGWS when the template gives one; otherwise the unit stays.
update {db}..PARTS_Product_Status set Udt = getdate(), WS = ifnull((select case when upper(@Result) = 'OK' then nullif(t.OKWS, '') else nullif(t.NGWS, '') end
    from fisdb..template t join fisdb..Product p on p.TemplateID = t.TemplateID
    where p.DatabaseName = '{db}' COLLATE NOCASE and t.WS = PARTS_Product_Status.WS limit 1), WS)
where SNO = @SNO
