-- params: @TableName, @FieldName, @KeyName, @KeyValue
-- Stand-in for the product database's procedure SPmyd_GetExpandFieldValue: the expand field @FieldName of
-- the @TableName row whose @KeyName is @KeyValue (EXPAND_FIELD_VALUE), as column Filedvalue.
select FieldValue as Filedvalue from {db}..EXPAND_FIELD_VALUE
where TableName = @TableName and FieldName = @FieldName and KeyName = @KeyName and KeyValue = @KeyValue
