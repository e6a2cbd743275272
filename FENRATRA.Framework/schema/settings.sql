CREATE TABLE settings (settingID COUNTER PRIMARY KEY, settingName TEXT(255), settingValue MEMO)
