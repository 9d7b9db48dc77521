-- The update settings of the configuration rules database (SQLite): one row.
CREATE TABLE UpdateSettings (
    AutoUpdates INTEGER NOT NULL,
    Frequency TEXT NOT NULL,
    Time TEXT NOT NULL
);

INSERT INTO UpdateSettings (AutoUpdates, Frequency, Time) VALUES (1, 'Daily', '03:00:00');
