-- The kiosk database, made on open by KioskDatabase.
CREATE TABLE IF NOT EXISTS cassettes (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    time_inserted TEXT NOT NULL,
    time_removed TEXT,
    removed_by INTEGER
);
CREATE TABLE IF NOT EXISTS cassette_bills (
    cassette_id INTEGER NOT NULL REFERENCES cassettes(id),
    nominal INTEGER NOT NULL,
    count INTEGER NOT NULL
);
CREATE TABLE IF NOT EXISTS payments (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    service_id INTEGER NOT NULL,
    amount NUMERIC NOT NULL,
    commission NUMERIC NOT NULL DEFAULT 0,
    created TEXT NOT NULL,
    paid INTEGER NOT NULL DEFAULT 0,
    closed INTEGER NOT NULL DEFAULT 0,
    sent INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS payment_params (
    pay_id INTEGER NOT NULL REFERENCES payments(id),
    name TEXT NOT NULL,
    value TEXT
);
CREATE TABLE IF NOT EXISTS kiosk_devices (
    device_type TEXT NOT NULL,
    model TEXT NOT NULL,
    serial TEXT NOT NULL,
    name TEXT,
    time_found TEXT NOT NULL,
    PRIMARY KEY (device_type, serial)
);
CREATE TABLE IF NOT EXISTS kiosk_config (
    key TEXT PRIMARY KEY,
    value TEXT,
    description TEXT
);
CREATE TABLE IF NOT EXISTS kiosk_properties (
    key TEXT PRIMARY KEY,
    value TEXT
);
CREATE TABLE IF NOT EXISTS event_log (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    time TEXT NOT NULL,
    source TEXT NOT NULL,
    code TEXT NOT NULL,
    data TEXT
);
