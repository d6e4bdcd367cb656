-- What the app needs to be used: the admin account (password "admin123", stored as
-- EDFunction.GetSHA256Encryption gives it), its role with every back-office page, and the
-- variable rows the pages read. The role's guid is the one EmergencySettingController.CheckVerifybool
-- takes the verify password from.

INSERT INTO role (role_guid, full_name, layer, created_by) VALUES
  ('B0556AD7-C1E1-47A1-A1F1-802E22714B33', '系統管理員', 0, '0');

INSERT INTO userinfo (userinfo_guid, role_guid, full_name, account, password, email, phone, created_by) VALUES
  ('00000000-0000-0000-0000-000000000001', 'B0556AD7-C1E1-47A1-A1F1-802E22714B33', '管理員', 'admin',
   'DRiQ0qGp6/faineD81jtAORuJ/EbtmXMQm+dqmHpUU0=', 'admin@example.com', '0900000000', '0');

-- Back-office pages (AuthType 2); ShowView is the controller the menu links to. The building
-- menu pages (AuthCode F1, F2, ... AuthType 1) are made by BuildMenuController.
INSERT INTO auth_page (AuthCode, AuthType, MainName, SubName, ShowView) VALUES
  ('A1', '2', '系統設定', '區域基本資料', 'BuildInfo'),
  ('A2', '2', '系統設定', '區域選單', 'BuildMenu'),
  ('A3', '2', '系統設定', '系統類別', 'SystemCategory'),
  ('A4', '2', '系統設定', '系統參數', 'Variable'),
  ('A5', '2', '設備管理', '設備管理', 'DeviceManage'),
  ('A6', '2', '設備管理', '設備匯入', 'DeviceImport'),
  ('A7', '2', '設備管理', 'Niagara 同步', 'NiagaraDataSynchronize'),
  ('A8', '2', '帳號管理', '帳號與角色', 'UserInfo'),
  ('A9', '2', '緊急應變', '緊急應變設定', 'EmergencySetting'),
  ('A10', '2', '緊急應變', '緊急聯絡編組', 'EmergencyGrouping'),
  ('A11', '2', '緊急應變', '緊急聯絡人', 'EmergencyContact'),
  ('A12', '2', '緊急應變', '緊急應變紀錄', 'EmergencyRecord'),
  ('A13', '2', '緊急應變', '緊急應變選單', 'EmergencyDeviceMenu'),
  ('A14', '2', '救災設備', '滅火器', 'RescueDevice/FireExtinguisher'),
  ('A15', '2', '救災設備', 'AED', 'RescueDevice/AED'),
  ('A16', '2', '系統設定', '背景服務計畫', 'ServicePlan');

INSERT INTO role_auth (role_guid, AuthCode, created_by)
  SELECT 'B0556AD7-C1E1-47A1-A1F1-802E22714B33', AuthCode, '0' FROM auth_page;

INSERT INTO variable (system_type, system_key, system_value, system_remark, system_priority) VALUES
  ('area', '區域', 'TPE', '區域代號', 0),
  ('website_config', 'website_url', 'http://localhost:5200/', '網站網址', 0),
  ('disaster', '火災', '1', '災類', 1),
  ('disaster', '地震', '2', '災類', 2),
  ('department', '總務部', '1', '部門', 1),
  ('department', '工務部', '2', '部門', 2);

-- A first system category (layer 2) and sub category (layer 3): SystemCategoryController numbers a
-- new one after the last one.
INSERT INTO variable (system_type, system_key, system_value, system_remark, system_priority) VALUES
  ('device_system_category_layer2', '機電', 'ME', '系統類別(第2層)', 1);
INSERT INTO variable (system_type, system_key, system_value, system_remark, system_priority, system_parent_id) VALUES
  ('device_system_category_layer3', '空調', 'AHU', '系統類別(第3層)', 1, LAST_INSERT_ID());
