CREATE TABLE symbolhistory (symbol TEXT(20), historyDate DATETIME)
