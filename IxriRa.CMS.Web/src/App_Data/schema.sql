-- 網站的資料庫結構：SQL 用到的每個資料表，以及預存程序 GetAllChildIdent。
-- MariaDB / MySQL, utf8mb4. Tools.SystemInit seeds the default rows at application start.

CREATE TABLE IF NOT EXISTS system_setting (
  Ident INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  Value TEXT,
  GroupType INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS system_apps (
  Ident INT AUTO_INCREMENT PRIMARY KEY,
  Id VARCHAR(100) NOT NULL DEFAULT '',
  Name VARCHAR(200) NOT NULL DEFAULT '',
  IconPath VARCHAR(500) NOT NULL DEFAULT '',
  ParentIdent INT NOT NULL,
  IsFolder INT NOT NULL DEFAULT 0,
  URL VARCHAR(500) NOT NULL DEFAULT '',
  Sort INT NOT NULL DEFAULT 0,
  EditorID VARCHAR(100),
  EditorName VARCHAR(200),
  EditDateTime DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS system_IOT_apps LIKE system_apps;

CREATE TABLE IF NOT EXISTS system_group (
  Ident INT AUTO_INCREMENT PRIMARY KEY,
  Id VARCHAR(100) NOT NULL,
  Name VARCHAR(200) NOT NULL DEFAULT '',
  Permission TEXT,
  EditorID VARCHAR(100),
  EditorName VARCHAR(200),
  EditDateTime DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS system_user (
  Ident INT AUTO_INCREMENT PRIMARY KEY,
  Id VARCHAR(100) NOT NULL UNIQUE,
  Name VARCHAR(200) NOT NULL DEFAULT '',
  Password VARCHAR(200) NOT NULL DEFAULT '',
  EditorID VARCHAR(100),
  EditorName VARCHAR(200),
  EditDateTime DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS system_user_group (
  UserIdent INT NOT NULL,
  GroupIdent INT NOT NULL,
  PRIMARY KEY (UserIdent, GroupIdent)
);

CREATE TABLE IF NOT EXISTS card_setting (
  Ident INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  Value TEXT,
  EditorID VARCHAR(100),
  EditorName VARCHAR(200),
  EditDateTime DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS system_building_area (
  Id INT PRIMARY KEY,
  Name VARCHAR(200) NOT NULL DEFAULT '',
  Enable INT NOT NULL DEFAULT 0,
  EditorID VARCHAR(100),
  EditorName VARCHAR(200),
  EditDateTime DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS system_building_tree (
  Ident INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(200) NOT NULL DEFAULT '',
  ParentIdent INT NOT NULL,
  Level INT NOT NULL DEFAULT 0,
  IsLeaf INT NOT NULL DEFAULT 0,
  EditorID VARCHAR(100),
  EditorName VARCHAR(200),
  EditDateTime DATETIME DEFAULT CURRENT_TIMESTAMP
);

-- 物件樹每一層的階層文字 (例如 棟、樓、號；「第」放在名稱前)
CREATE TABLE IF NOT EXISTS system_id_rule (
  Level INT PRIMARY KEY,
  Text VARCHAR(50) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS system_debug_log (
  Ident INT AUTO_INCREMENT PRIMARY KEY,
  LogInfo TEXT,
  LogTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS system_attachment (
  ident INT AUTO_INCREMENT PRIMARY KEY,
  obj_ident VARCHAR(100) NOT NULL,
  uploader_id VARCHAR(100) NOT NULL DEFAULT '',
  url VARCHAR(500) NOT NULL DEFAULT '',
  file_name VARCHAR(500) NOT NULL DEFAULT '',
  size BIGINT NOT NULL DEFAULT 0,
  md5 VARCHAR(100) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS message_detail (
  msg_ident INT AUTO_INCREMENT PRIMARY KEY,
  subject VARCHAR(500) NOT NULL DEFAULT '',
  priority INT NOT NULL DEFAULT 0,
  content_text MEDIUMTEXT,
  attach_count INT NOT NULL DEFAULT 0,
  msg_datetime DATETIME,
  size BIGINT NOT NULL DEFAULT 0,
  read_notice INT NOT NULL DEFAULT 0,
  owner_ident VARCHAR(100),
  owner_name VARCHAR(200),
  location VARCHAR(20),
  edit_to TEXT,
  edit_cc TEXT,
  edit_bcc TEXT
);

CREATE TABLE IF NOT EXISTS message_receiver (
  ident INT AUTO_INCREMENT PRIMARY KEY,
  msg_ident INT NOT NULL,
  address_type INT NOT NULL,
  user_ident VARCHAR(100) NOT NULL,
  location VARCHAR(20),
  read_notified INT NOT NULL DEFAULT 0
);

-- 發給設備顯示的訊息 (MsgType 1: 圖文, 2: 圖片)
CREATE TABLE IF NOT EXISTS message_post (
  Ident INT AUTO_INCREMENT PRIMARY KEY,
  Subject VARCHAR(500) NOT NULL DEFAULT '',
  Content MEDIUMTEXT,
  MsgType INT NOT NULL DEFAULT 1,
  ImgContent LONGBLOB,
  ImgContentType VARCHAR(100)
);

CREATE TABLE IF NOT EXISTS system_device_Mifare (
  Ident INT AUTO_INCREMENT PRIMARY KEY,
  ID VARCHAR(50) NOT NULL,
  SubID VARCHAR(50) NOT NULL DEFAULT '',
  Mifare VARCHAR(100) NOT NULL,
  State INT NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS system_device_tree (
  Ident INT AUTO_INCREMENT PRIMARY KEY,
  ID VARCHAR(50) NOT NULL,
  IP VARCHAR(50) NOT NULL
);

CREATE TABLE IF NOT EXISTS user_mail (
  UserID VARCHAR(50) PRIMARY KEY,
  OL INT NOT NULL DEFAULT 0,
  RL INT NOT NULL DEFAULT 0,
  PK INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS iot_device_files (
  filename VARCHAR(500) PRIMARY KEY,
  content LONGBLOB
);

CREATE TABLE IF NOT EXISTS ehome_gateway (
  HouseID VARCHAR(50) NOT NULL,
  IP VARCHAR(50) NOT NULL,
  SNID VARCHAR(100),
  Enable INT NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS ehome_scene (
  Ident INT NOT NULL,
  HouseID VARCHAR(50) NOT NULL,
  Name VARCHAR(200),
  Sort INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ehome_scene_device (
  SceneIdent INT NOT NULL,
  DeviceId VARCHAR(100) NOT NULL,
  DeviceType VARCHAR(50),
  SettingStatus1 VARCHAR(50),
  SettingStatus2 VARCHAR(50),
  SettingStatus3 VARCHAR(50),
  Online VARCHAR(10)
);

-- 卡片服務寫入的即時天氣 (Openweathermap 為 JSON)
CREATE TABLE IF NOT EXISTS weather_info (
  CityName VARCHAR(100),
  Aqicn VARCHAR(50),
  Openweathermap TEXT,
  UpdateDateTime DATETIME
);

CREATE TABLE IF NOT EXISTS SampleTree (
  FolderID INT AUTO_INCREMENT PRIMARY KEY,
  FolderName VARCHAR(200) NOT NULL DEFAULT '',
  ParentFolderID INT NULL
);

CREATE TABLE IF NOT EXISTS Table1 (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(200)
);

-- 傳回節點本身與其下所有節點的識別碼，以逗號分隔 (例如 5,8,9,12)
DROP PROCEDURE IF EXISTS GetAllChildIdent;
DELIMITER //
CREATE PROCEDURE GetAllChildIdent(IN tableName VARCHAR(64), IN identColName VARCHAR(64), IN parentIdentColName VARCHAR(64), IN parentIdent VARCHAR(64))
BEGIN
  DECLARE result TEXT DEFAULT parentIdent;
  SET SESSION group_concat_max_len = 1000000;
  SET @level = parentIdent;
  WHILE @level IS NOT NULL DO
    SET @sql = CONCAT('SELECT GROUP_CONCAT(`', identColName, '`) INTO @level FROM `', tableName, '` WHERE FIND_IN_SET(`', parentIdentColName, '`, ?) > 0 AND `', identColName, '` <> `', parentIdentColName, '`');
    SET @parents = @level;
    PREPARE statement FROM @sql;
    EXECUTE statement USING @parents;
    DEALLOCATE PREPARE statement;
    IF @level IS NOT NULL THEN
      SET result = CONCAT(result, ',', @level);
    END IF;
  END WHILE;
  SELECT result;
END //
DELIMITER ;
