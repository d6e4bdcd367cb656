-- MariaDB schema of the building-management web app: the tables its controllers read and write.
-- Every table keeps who / when columns; "deleted = 1" marks a soft-deleted row.

CREATE TABLE variable (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  deleted TINYINT NOT NULL DEFAULT 0,
  system_type VARCHAR(50), system_key VARCHAR(100), system_value VARCHAR(255), system_remark VARCHAR(255), full_name VARCHAR(100),
  system_priority INT NOT NULL DEFAULT 0, system_parent_id INT NOT NULL DEFAULT 0,
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

-- A building's guid is its tag (the code adds buildings, floors, pages and devices by tag and
-- reads them back by guid).
CREATE TABLE building (
  deleted TINYINT NOT NULL DEFAULT 0, status TINYINT NOT NULL DEFAULT 0,
  area_tag VARCHAR(50), building_tag VARCHAR(50) NOT NULL PRIMARY KEY, building_guid VARCHAR(50) DEFAULT (building_tag),
  full_name VARCHAR(100),
  ip_address VARCHAR(50), ip_port VARCHAR(10), priority INT NOT NULL DEFAULT 0,
  orgName_3D VARCHAR(255), saveName_3D VARCHAR(255), extName_3D VARCHAR(20), urn_3D TEXT,
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE floor (
  floor_guid VARCHAR(36) NOT NULL PRIMARY KEY,
  deleted TINYINT NOT NULL DEFAULT 0, status TINYINT NOT NULL DEFAULT 0,
  building_tag VARCHAR(50), building_guid VARCHAR(50) DEFAULT (building_tag), full_name VARCHAR(100), InitMapName VARCHAR(255), floor_map_name VARCHAR(255),
  orgName_3D VARCHAR(255), saveName_3D VARCHAR(255), extName_3D VARCHAR(20), priority INT NOT NULL DEFAULT 0,
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE building_menu (
  building_tag VARCHAR(50) NOT NULL, main_system_tag VARCHAR(50) NOT NULL, sub_system_tag VARCHAR(50) NOT NULL,
  sub_system_guid VARCHAR(36), deleted TINYINT NOT NULL DEFAULT 0,
  left_drawing TINYINT, left_icon_click TINYINT, left_icon_click_url VARCHAR(255), left_icon_click_url_width INT,
  left_icon_click_url_height INT, left_planimetric_click TINYINT, left_planimetric_floor_guid VARCHAR(36),
  left_riser_diagram_url VARCHAR(255), left_system_url VARCHAR(255),
  right_drawing TINYINT, right_icon_click TINYINT, right_icon_click_url VARCHAR(255), right_icon_click_url_width INT,
  right_icon_click_url_height INT, right_planimetric_click TINYINT, right_planimetric_floor_guid VARCHAR(36),
  right_riser_diagram_url VARCHAR(255), right_system_url VARCHAR(255),
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME,
  PRIMARY KEY (building_tag, main_system_tag, sub_system_tag)
);

CREATE TABLE sub_system_floor (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  deleted TINYINT NOT NULL DEFAULT 0, status TINYINT NOT NULL DEFAULT 0,
  building_tag VARCHAR(50), main_system_tag VARCHAR(50), sub_system_tag VARCHAR(50), floor_tag VARCHAR(100), floor_guid VARCHAR(36),
  is_link TINYINT NOT NULL DEFAULT 1,
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE auth_page (
  AuthCode VARCHAR(20) NOT NULL PRIMARY KEY,
  AuthType VARCHAR(10), MainName VARCHAR(100), SubName VARCHAR(100), ShowView VARCHAR(100),
  building_tag VARCHAR(50), building_guid VARCHAR(50) DEFAULT (building_tag),
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE role (
  role_guid VARCHAR(36) NOT NULL PRIMARY KEY,
  deleted TINYINT NOT NULL DEFAULT 0, status TINYINT NOT NULL DEFAULT 1,
  full_name VARCHAR(100), layer TINYINT NOT NULL DEFAULT 1,
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE role_auth (
  role_guid VARCHAR(36) NOT NULL, AuthCode VARCHAR(20) NOT NULL,
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (role_guid, AuthCode)
);

CREATE TABLE userinfo (
  userinfo_guid VARCHAR(36) NOT NULL PRIMARY KEY,
  deleted TINYINT NOT NULL DEFAULT 0, status TINYINT NOT NULL DEFAULT 1,
  role_guid VARCHAR(36), full_name VARCHAR(100), account VARCHAR(100) NOT NULL UNIQUE, password VARCHAR(100),
  tel VARCHAR(50), phone VARCHAR(50), email VARCHAR(255),
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE device (
  device_guid VARCHAR(36) NOT NULL PRIMARY KEY,
  deleted TINYINT NOT NULL DEFAULT 0, status TINYINT NOT NULL DEFAULT 0,
  main_system_guid VARCHAR(36), sub_system_guid VARCHAR(36), floor_guid VARCHAR(36), building_tag VARCHAR(50),
  device_area_tag VARCHAR(50), device_building_tag VARCHAR(50), building_guid VARCHAR(50) DEFAULT (device_building_tag), device_system_tag VARCHAR(50), device_floor_tag VARCHAR(50),
  device_name_tag VARCHAR(50), device_last_name VARCHAR(50), device_serial_tag VARCHAR(50), device_number VARCHAR(255),
  device_model VARCHAR(100), device_system_category_layer3 VARCHAR(50), device_master VARCHAR(255),
  full_name VARCHAR(255), device_coordinate VARCHAR(100), device_coordinate_3d VARCHAR(255), forge_dbid VARCHAR(50),
  device_image VARCHAR(255), device_close_color VARCHAR(20), device_normal_color VARCHAR(20), device_error_color VARCHAR(20),
  device_flashing VARCHAR(10), device_ip VARCHAR(50), device_port VARCHAR(10), priority INT NOT NULL DEFAULT 0,
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE device_disaster (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  device_guid VARCHAR(36) NOT NULL, device_system_type VARCHAR(50) DEFAULT 'disaster', device_system_value VARCHAR(50),
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE device_item (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  device_item_guid VARCHAR(36), sub_system_guid VARCHAR(36), deleted TINYINT NOT NULL DEFAULT 0,
  device_area_tag VARCHAR(50), device_building_tag VARCHAR(50), device_system_tag VARCHAR(50), device_floor_tag VARCHAR(50),
  device_name_tag VARCHAR(50), device_last_name_tag VARCHAR(50), device_serial_tag VARCHAR(50), niagara_tags VARCHAR(255),
  full_name VARCHAR(100), points VARCHAR(100), unit VARCHAR(20),
  is_show TINYINT NOT NULL DEFAULT 0, is_show_riserDiagram TINYINT NOT NULL DEFAULT 0, is_controll TINYINT NOT NULL DEFAULT 0,
  is_bool TINYINT NOT NULL DEFAULT 0, is_link TINYINT NOT NULL DEFAULT 0, is_show_history INT NOT NULL DEFAULT 0,
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE device_kind (
  device_kind_guid VARCHAR(36) NOT NULL PRIMARY KEY, deleted TINYINT NOT NULL DEFAULT 0,
  device_building_tag VARCHAR(50), device_system_tag VARCHAR(50), device_floor_tag VARCHAR(50), device_name_tag VARCHAR(50),
  device_image VARCHAR(255),
  device_normal_text VARCHAR(50), device_normal_color VARCHAR(20), device_normal_flashing VARCHAR(10),
  device_normal_point_guid VARCHAR(36), device_normal_point_id VARCHAR(36), device_normal_point_name VARCHAR(100),
  device_normal_point_col VARCHAR(50), device_normal_point_value VARCHAR(50),
  device_close_text VARCHAR(50), device_close_color VARCHAR(20), device_close_flashing VARCHAR(10),
  device_close_point_guid VARCHAR(36), device_close_point_id VARCHAR(36), device_close_point_name VARCHAR(100),
  device_close_point_col VARCHAR(50), device_close_point_value VARCHAR(50),
  device_error_text VARCHAR(50), device_error_color VARCHAR(20), device_error_flashing VARCHAR(10),
  device_error_point_guid VARCHAR(36), device_error_point_id VARCHAR(36), device_error_point_name VARCHAR(100),
  device_error_point_col VARCHAR(50), device_error_point_value VARCHAR(50), device_error_independent VARCHAR(10),
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE device_master (
  device_master_guid VARCHAR(36) NOT NULL PRIMARY KEY, deleted TINYINT NOT NULL DEFAULT 0,
  device_building_tag VARCHAR(50), device_name_tag VARCHAR(50), device_master_number VARCHAR(255),
  device_master_full_name VARCHAR(255), device_master_icon VARCHAR(255),
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE device_node (
  device_node_guid VARCHAR(36) NOT NULL PRIMARY KEY, deleted TINYINT NOT NULL DEFAULT 0,
  device_guid VARCHAR(36), full_name VARCHAR(100), device_node_coordinate VARCHAR(100), device_node_coordinate_3d VARCHAR(255),
  forge_dbid VARCHAR(50), priority INT NOT NULL DEFAULT 0,
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

-- DeviceManageController.ResetDeviceGroup drops and rebuilds this table with the same columns.
CREATE TABLE device_group (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  device_disaster VARCHAR(50), device_building_tag VARCHAR(36), device_floor_guid VARCHAR(36), device_area_tag VARCHAR(50),
  device_system_category_layer2 VARCHAR(50), device_system_category_layer3 VARCHAR(50), device_amount INT NOT NULL DEFAULT 0
);

CREATE TABLE device_import_temp (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  device_number VARCHAR(255), device_system_category_layer3 VARCHAR(50), device_disaster VARCHAR(50), device_result VARCHAR(255),
  created_at DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE device_import_ckeck_temp (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  device_building_tag VARCHAR(50), device_system_tag VARCHAR(50), device_floor_tag VARCHAR(50), device_name_tag VARCHAR(50),
  device_serial_tag VARCHAR(50), device_number VARCHAR(255), device_system_category_layer3 VARCHAR(50),
  device_disaster VARCHAR(50), is_correct TINYINT NOT NULL DEFAULT 0,
  created_at DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE import_niagara_tag (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  niagara_tags VARCHAR(255), device_area_tag VARCHAR(50), device_building_tag VARCHAR(50), device_system_tag VARCHAR(50),
  device_floor_tag VARCHAR(50), device_name_tag VARCHAR(50), device_last_name_tag VARCHAR(50), device_serial_tag VARCHAR(50),
  created_at DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE emergency_setting (
  emergency_guid VARCHAR(36) NOT NULL PRIMARY KEY, deleted TINYINT NOT NULL DEFAULT 0,
  priority INT NOT NULL DEFAULT 0, big_setting INT, full_name VARCHAR(255), set_doing TEXT,
  url_text VARCHAR(255), url_link VARCHAR(255), not_answer TINYINT NOT NULL DEFAULT 0,
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE emergency_member (
  emergency_member_guid VARCHAR(36) NOT NULL PRIMARY KEY, deleted TINYINT NOT NULL DEFAULT 0,
  `grouping` INT, full_name VARCHAR(100), department INT, phone VARCHAR(50), lineid VARCHAR(100), email VARCHAR(255),
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE emergency_event (
  emergency_event_guid VARCHAR(36) NOT NULL PRIMARY KEY, deleted TINYINT NOT NULL DEFAULT 0,
  disaster INT, device_guid VARCHAR(36), building_guid VARCHAR(50), type TINYINT,
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE emergency_item (
  emergency_item_guid VARCHAR(36) NOT NULL PRIMARY KEY, deleted TINYINT NOT NULL DEFAULT 0,
  event_guid VARCHAR(36), big_setting VARCHAR(50), step_setting VARCHAR(255), finished TINYINT NOT NULL DEFAULT 0,
  reason TEXT,
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE rescue_device (
  rescue_device_guid VARCHAR(36) NOT NULL PRIMARY KEY, deleted TINYINT NOT NULL DEFAULT 0,
  rescue_device_id VARCHAR(100), rescue_device_kind TINYINT, building_guid VARCHAR(50), floor_guid VARCHAR(36),
  floor_name VARCHAR(100), location VARCHAR(255),
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE background_service_plan (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY, deleted TINYINT NOT NULL DEFAULT 0,
  plan_name VARCHAR(100), building_guid VARCHAR(50), target_table VARCHAR(100), execution_time INT,
  execution_type TINYINT, start_time DATETIME, end_time DATETIME, last_create_time DATETIME,
  repeat_times INT NOT NULL DEFAULT 0, status TINYINT NOT NULL DEFAULT 0,
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_by VARCHAR(36), updated_at DATETIME
);

CREATE TABLE background_service_task (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  task_type TINYINT, target_ip VARCHAR(100), target_table VARCHAR(100), mode VARCHAR(20),
  target_data LONGTEXT, target_files LONGTEXT, repeat_times INT NOT NULL DEFAULT 0, is_complete TINYINT NOT NULL DEFAULT 0,
  complete_at DATETIME, created_at DATETIME DEFAULT CURRENT_TIMESTAMP, updated_at DATETIME
);

CREATE TABLE operation_log (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  user_guid VARCHAR(36), operation_type TINYINT, building_guid VARCHAR(36), main_system_guid VARCHAR(36),
  sub_system_guid VARCHAR(36), floor_guid VARCHAR(36), device_guid VARCHAR(36), action_name VARCHAR(100),
  parameter LONGTEXT, created_at DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE operation_back_log (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  controller_name VARCHAR(100), action_name VARCHAR(100), parameter LONGTEXT,
  created_by VARCHAR(36), created_at DATETIME DEFAULT CURRENT_TIMESTAMP
);
