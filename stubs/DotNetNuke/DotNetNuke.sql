-- Stand-in for DotNetNuke's own tables on the example site's database (MariaDB): the modules on
-- the site's pages (tabs), with the folder, main view and controller of each module's kind, and
-- the modules' settings. The rows are the example site's pages.
CREATE TABLE IF NOT EXISTS Modules (
  ModuleID INT NOT NULL PRIMARY KEY,
  PortalID INT NOT NULL DEFAULT 0,
  TabID INT NOT NULL,
  ModuleTitle VARCHAR(128) NOT NULL DEFAULT '',
  FolderName VARCHAR(128) NOT NULL,
  ControlSrc VARCHAR(128) NOT NULL,
  BusinessControllerClass VARCHAR(256) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS ModuleSettings (
  ModuleID INT NOT NULL,
  SettingName VARCHAR(50) NOT NULL,
  SettingValue TEXT NULL,
  PRIMARY KEY (ModuleID, SettingName)
);

REPLACE INTO Modules (ModuleID, PortalID, TabID, ModuleTitle, FolderName, ControlSrc, BusinessControllerClass) VALUES
  (1, 0, 1, 'Contact us', 'belmerix.Data.Form', 'ViewForm.ascx', 'belmerix.Data.Form.FormController, belmerix.Data.Form'),
  (2, 0, 2, 'Messages', 'belmerix.Data.List', 'ViewList.ascx', 'belmerix.Data.List.ListController, belmerix.Data.List'),
  (3, 0, 3, 'Message', 'belmerix.Data.View', 'ViewData.ascx', ''),
  (4, 0, 4, 'Your profile', 'belmerix.Data.Form', 'ViewForm.ascx', 'belmerix.Data.Form.FormController, belmerix.Data.Form'),
  (5, 0, 5, 'Members', 'belmerix.Data.List', 'ViewList.ascx', 'belmerix.Data.List.ListController, belmerix.Data.List');

-- The view module's settings: the form whose users' sets it shows, and its template.
INSERT IGNORE INTO ModuleSettings (ModuleID, SettingName, SettingValue) VALUES
  (3, 'FormId', 'contact'), (3, 'TemplateFile', 'DefaultTemplate.ascx');
