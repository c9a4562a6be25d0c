-- Tables that ClsPostgreSQLAcc (lib/ASM970.Lib/ClsPostgreSQL) reads on each unit's server.
-- Camera and alarm IDs are the logical IDs of the unit's structure lists.

-- 録画データ: one recorded span of a camera
CREATE TABLE rec_data (
    unit_id    integer   NOT NULL,
    camera_id  integer   NOT NULL,
    start_time timestamp NOT NULL,
    end_time   timestamp NOT NULL
);

-- アラーム履歴: one occurrence of an alarm
CREATE TABLE alm_data (
    unit_id    integer   NOT NULL,
    alarm_id   integer   NOT NULL,
    alarm_time timestamp NOT NULL
);
