-- 熱泵與電錶頁面 (pump/page1, 2, 3, 6, 7) 的資料表；在 schema.sql 之後載入。

-- 電錶讀數：F_EP 為累計度數 (kWh)，F_Power 為瞬時功率 (kW)。
CREATE TABLE IF NOT EXISTS TB_Energy (
  F_Energy_Id INT NOT NULL,
  F_DateTime DATETIME NOT NULL,
  F_EP DOUBLE,
  F_Power DOUBLE,
  KEY (F_Energy_Id, F_DateTime),
  KEY (F_DateTime)
);

-- 電價：txt1_* 夏月 (6/1-9/30)，txt2_* 非夏月；5/6/7 平日 07:30-22:30、00:00-07:30、22:30-24:00，
-- 8/9/10 週六同樣三段，11 週日全日。
CREATE TABLE IF NOT EXISTS TB_Set (
  vindex VARCHAR(10) NOT NULL PRIMARY KEY,
  txt1_5 VARCHAR(20), txt1_6 VARCHAR(20), txt1_7 VARCHAR(20), txt1_8 VARCHAR(20),
  txt1_9 VARCHAR(20), txt1_10 VARCHAR(20), txt1_11 VARCHAR(20),
  txt2_5 VARCHAR(20), txt2_6 VARCHAR(20), txt2_7 VARCHAR(20), txt2_8 VARCHAR(20),
  txt2_9 VARCHAR(20), txt2_10 VARCHAR(20), txt2_11 VARCHAR(20)
);
INSERT IGNORE INTO TB_Set VALUES ('1', '4.44', '1.80', '1.80', '2.00', '1.80', '1.80', '1.80',
                                       '4.23', '1.73', '1.73', '1.91', '1.73', '1.73', '1.73');

CREATE TABLE IF NOT EXISTS TB_ALARM (
  F_ALARMDateTime DATETIME NOT NULL,
  F_CHECKDateTime DATETIME,
  F_CHECKUser VARCHAR(100),
  KEY (F_ALARMDateTime)
);

-- 表組狀態：F_Status 1 為正常 (燈不亮)。
CREATE TABLE IF NOT EXISTS TB_DeviceStatus (
  F_Energy_Id INT NOT NULL PRIMARY KEY,
  F_Status INT
);

-- 熱泵紀錄：溫度 (°C)、累計電度 ckw1-4 (kWh)、累計水量 watermeter (公升)、補水 wateradd。
CREATE TABLE IF NOT EXISTS pumplog (
  logdatetime DATETIME NOT NULL,
  hotoutc1 DOUBLE, coldoutc1 DOUBLE, outc1 DOUBLE, outc2 DOUBLE,
  ckw1 DOUBLE, ckw2 DOUBLE, ckw3 DOUBLE, ckw4 DOUBLE,
  watermeter DOUBLE, wateradd DOUBLE,
  KEY (logdatetime)
);

-- 每日 COP，由 page6 於次日寫入。
CREATE TABLE IF NOT EXISTS copdata (
  wdatetime DATE NOT NULL PRIMARY KEY,
  cop DOUBLE
);
