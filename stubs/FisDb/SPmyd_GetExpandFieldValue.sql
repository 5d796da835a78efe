-- params: @TableName, @FieldName, @KeyName, @KeyValue
-- Stand-in for the product database's procedure SPmyd_GetExpandFieldValue: the value of an expand field
-- (for instance a model's ImagePath) of the row of @TableName whose @KeyName is @KeyValue.
SELECT FieldValue AS Filedvalue FROM {db}..EXPAND_FIELD_VALUE
WHERE TableName = @TableName AND FieldName = @FieldName AND KeyName = @KeyName AND KeyValue = @KeyValue;
