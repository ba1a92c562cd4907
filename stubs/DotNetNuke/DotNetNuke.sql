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
  (1, 0, 1, 'Contact us', 'belmerix.Data.Form', 'ViewForm.ascx', 'belmerix.Data.Form.FormController, belmerix.Data.Form');
