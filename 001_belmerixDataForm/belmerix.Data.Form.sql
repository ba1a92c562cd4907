-- The form module's tables and procedures, for MariaDB. The list (002) and view (003) modules
-- read the same tables. Load with: mysql belmerix < 001_belmerixDataForm/belmerix.Data.Form.sql
-- Procedure parameters are named p_... so that they never shadow a column.

CREATE TABLE IF NOT EXISTS belmerix_Forms (
  FormId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ModuleId INT NOT NULL,
  FormIdName VARCHAR(50) NOT NULL,
  FormType INT NOT NULL,
  DefaultLangCode VARCHAR(6) NOT NULL DEFAULT '',
  CreatedByUser INT NOT NULL,
  CreatedDate DATETIME NOT NULL,
  ThankYouUrl TEXT,
  EmailTo TEXT,
  FormHookControl VARCHAR(255),
  CssFile VARCHAR(255),
  KEY (ModuleId)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS belmerix_FormStrings (
  FormId INT NOT NULL,
  IDName VARCHAR(50) NOT NULL,
  LangCode VARCHAR(6) NOT NULL DEFAULT '',
  Text TEXT,
  Help TEXT,
  PRIMARY KEY (FormId, IDName, LangCode)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS belmerix_FormGroups (
  GroupId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  FormId INT NOT NULL,
  GroupIdName VARCHAR(50) NOT NULL,
  GroupControlName VARCHAR(50) NOT NULL,
  GroupNo INT NOT NULL,
  KEY (FormId)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS belmerix_Questions (
  QuestionId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  GroupId INT NOT NULL,
  QuestionIdName VARCHAR(50) NOT NULL,
  DisplayStyle VARCHAR(50) NOT NULL DEFAULT '',
  Required BOOLEAN NOT NULL,
  DNNProperty VARCHAR(60) NOT NULL DEFAULT '',
  DefaultValue TEXT,
  QuestionControlName VARCHAR(50) NOT NULL,
  QuestionTypeName VARCHAR(50) NOT NULL,
  QuestionNo INT NOT NULL,
  KEY (GroupId)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS belmerix_QuestionOptions (
  QuestionOptionId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  QuestionId INT NOT NULL,
  QuestionOptionIdName VARCHAR(50) NOT NULL DEFAULT '',
  QuestionOption VARCHAR(50) NOT NULL DEFAULT '',
  Specify BOOLEAN NOT NULL,
  Checked BOOLEAN NOT NULL,
  Javascript TEXT,
  KEY (QuestionId)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS belmerix_QuestionDepends (
  QuestionDependId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  QuestionId INT NOT NULL,
  DependsOnQuestionIdName VARCHAR(50) NOT NULL,
  ComparisonType VARCHAR(5) NOT NULL DEFAULT '',
  ComparisonOperator VARCHAR(5) NOT NULL DEFAULT '',
  ComparisonValue VARCHAR(50) NOT NULL DEFAULT '',
  KEY (QuestionId)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS belmerix_ResultSets (
  ResultSetId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  FormId INT NOT NULL DEFAULT 0,
  FormIdName VARCHAR(50) NOT NULL,
  PortalId INT NOT NULL,
  UserId INT NOT NULL,
  UserName VARCHAR(256) NOT NULL DEFAULT '',
  LangCode VARCHAR(6) NOT NULL DEFAULT '',
  Validates BOOLEAN NOT NULL,
  Authorised BOOLEAN NOT NULL,
  IPaddress VARCHAR(20) NOT NULL DEFAULT '',
  Action VARCHAR(50) NOT NULL DEFAULT '',
  ResultTime DATETIME NOT NULL,
  Deleted BOOLEAN NOT NULL DEFAULT 0,
  KEY (FormIdName, PortalId)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS belmerix_Results (
  ResultId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ResultSetId INT NOT NULL,
  GroupIdName VARCHAR(50) NOT NULL,
  QuestionIdName VARCHAR(50) NOT NULL,
  QuestionOptionIdName VARCHAR(50) NOT NULL DEFAULT '',
  ResultValue TEXT,
  KEY (ResultSetId)
) DEFAULT CHARSET=utf8mb4;

DELIMITER //

-- Readers

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_GetForm(p_ModuleId INT)
BEGIN
  SELECT ModuleId, FormId, FormIdName, FormType, DefaultLangCode, CreatedByUser, CreatedDate,
         ThankYouUrl, EmailTo, FormHookControl, CssFile
    FROM belmerix_Forms WHERE ModuleId = p_ModuleId ORDER BY FormId LIMIT 1;
END //

-- The strings of the default language and of the user's (a LIKE pattern such as 'en%'): the
-- default language's first, then the shortest codes.
CREATE OR REPLACE PROCEDURE belmerix_Data_Form_GetStrings(p_FormId INT, p_DefaultLangCode VARCHAR(6), p_UserLangCode VARCHAR(8))
BEGIN
  SELECT IDName, LangCode, Text, Help FROM belmerix_FormStrings
   WHERE FormId = p_FormId AND (LangCode = p_DefaultLangCode OR LangCode LIKE p_UserLangCode)
   ORDER BY IDName, LangCode <> p_DefaultLangCode, LENGTH(LangCode);
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_GetAllStrings(p_FormId INT)
BEGIN
  SELECT IDName, LangCode, Text, Help FROM belmerix_FormStrings WHERE FormId = p_FormId ORDER BY IDName, LangCode;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_GetGroups(p_FormId INT)
BEGIN
  SELECT GroupId, GroupIdName, GroupControlName, GroupNo FROM belmerix_FormGroups
   WHERE FormId = p_FormId ORDER BY GroupNo, GroupId;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_GetQuestions(p_GroupId INT)
BEGIN
  SELECT QuestionId, QuestionIdName, DisplayStyle, Required, DNNProperty, DefaultValue,
         QuestionControlName, QuestionTypeName, QuestionNo
    FROM belmerix_Questions WHERE GroupId = p_GroupId ORDER BY QuestionNo, QuestionId;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_GetQuestionOptions(p_QuestionId INT)
BEGIN
  SELECT QuestionOptionIdName, QuestionOption, Specify, Checked, Javascript
    FROM belmerix_QuestionOptions WHERE QuestionId = p_QuestionId ORDER BY QuestionOptionId;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_GetQuestionDepends(p_QuestionId INT)
BEGIN
  SELECT DependsOnQuestionIdName, ComparisonType, ComparisonOperator, ComparisonValue
    FROM belmerix_QuestionDepends WHERE QuestionId = p_QuestionId ORDER BY QuestionDependId;
END //

-- Every result set of the user for the form, newest first.
CREATE OR REPLACE PROCEDURE belmerix_Data_Form_GetLastResultSet(p_FormIdName VARCHAR(50), p_PortalId INT, p_UserId INT, p_ShowDeleted BOOLEAN)
BEGIN
  SELECT ResultSetId, Validates, Authorised, ResultTime FROM belmerix_ResultSets
   WHERE FormIdName = p_FormIdName AND PortalId = p_PortalId AND UserId = p_UserId AND (p_ShowDeleted OR NOT Deleted)
   ORDER BY ResultTime DESC, ResultSetId DESC;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_GetLastResults(p_ResultSetId INT)
BEGIN
  SELECT GroupIdName, QuestionIdName, QuestionOptionIdName, ResultValue
    FROM belmerix_Results WHERE ResultSetId = p_ResultSetId ORDER BY ResultId;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_GetResultSets(p_FormIdName VARCHAR(50), p_PortalId INT, p_ShowDeleted BOOLEAN, p_UserSearch VARCHAR(256))
BEGIN
  SELECT ResultSetId, ResultTime, FormId, FormIdName, UserId, UserName, LangCode, Validates, Authorised, IPaddress, Action
    FROM belmerix_ResultSets
   WHERE FormIdName = p_FormIdName AND PortalId = p_PortalId AND (p_ShowDeleted OR NOT Deleted)
     AND (p_UserSearch IS NULL OR UserName LIKE CONCAT('%', p_UserSearch, '%'))
   ORDER BY ResultTime DESC, ResultSetId DESC;
END //

-- For each user, the newest result set when it still waits for authorisation.
CREATE OR REPLACE PROCEDURE belmerix_Data_Form_GetResultSetsToModerate(p_FormIdName VARCHAR(50), p_PortalId INT, p_UserSearch VARCHAR(256))
BEGIN
  SELECT r.ResultSetId, r.ResultTime, r.FormId, r.FormIdName, r.UserId, r.UserName, r.LangCode, r.Validates,
         r.Authorised, r.IPaddress, r.Action
    FROM belmerix_ResultSets r
   WHERE r.FormIdName = p_FormIdName AND r.PortalId = p_PortalId AND NOT r.Deleted AND NOT r.Authorised AND r.Validates
     AND (p_UserSearch IS NULL OR r.UserName LIKE CONCAT('%', p_UserSearch, '%'))
     AND r.ResultSetId = (SELECT n.ResultSetId FROM belmerix_ResultSets n
                           WHERE n.FormIdName = r.FormIdName AND n.PortalId = r.PortalId AND n.UserId = r.UserId AND NOT n.Deleted
                           ORDER BY n.ResultTime DESC, n.ResultSetId DESC LIMIT 1)
   ORDER BY r.ResultTime DESC, r.ResultSetId DESC;
END //

-- Writers

-- FormId 0 deletes every form of the module.
CREATE OR REPLACE PROCEDURE belmerix_Data_Form_DeleteAllForm(p_ModuleId INT, p_FormId INT)
BEGIN
  DELETE d FROM belmerix_QuestionDepends d JOIN belmerix_Questions q ON q.QuestionId = d.QuestionId
    JOIN belmerix_FormGroups g ON g.GroupId = q.GroupId JOIN belmerix_Forms f ON f.FormId = g.FormId
   WHERE f.ModuleId = p_ModuleId AND (p_FormId = 0 OR f.FormId = p_FormId);
  DELETE o FROM belmerix_QuestionOptions o JOIN belmerix_Questions q ON q.QuestionId = o.QuestionId
    JOIN belmerix_FormGroups g ON g.GroupId = q.GroupId JOIN belmerix_Forms f ON f.FormId = g.FormId
   WHERE f.ModuleId = p_ModuleId AND (p_FormId = 0 OR f.FormId = p_FormId);
  DELETE q FROM belmerix_Questions q JOIN belmerix_FormGroups g ON g.GroupId = q.GroupId
    JOIN belmerix_Forms f ON f.FormId = g.FormId
   WHERE f.ModuleId = p_ModuleId AND (p_FormId = 0 OR f.FormId = p_FormId);
  DELETE g FROM belmerix_FormGroups g JOIN belmerix_Forms f ON f.FormId = g.FormId
   WHERE f.ModuleId = p_ModuleId AND (p_FormId = 0 OR f.FormId = p_FormId);
  DELETE s FROM belmerix_FormStrings s JOIN belmerix_Forms f ON f.FormId = s.FormId
   WHERE f.ModuleId = p_ModuleId AND (p_FormId = 0 OR f.FormId = p_FormId);
  DELETE FROM belmerix_Forms WHERE ModuleId = p_ModuleId AND (p_FormId = 0 OR FormId = p_FormId);
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_AddForm(p_ModuleId INT, p_FormIdName VARCHAR(50), p_FormType INT,
  p_DefaultLangCode VARCHAR(6), p_UserId INT, p_ThankYouUrl TEXT, p_EmailTo TEXT, p_FormHookControl VARCHAR(255), p_CssFile VARCHAR(255))
BEGIN
  DECLARE v_FormId INT;
  INSERT INTO belmerix_Forms (ModuleId, FormIdName, FormType, DefaultLangCode, CreatedByUser, CreatedDate,
                              ThankYouUrl, EmailTo, FormHookControl, CssFile)
  VALUES (p_ModuleId, p_FormIdName, p_FormType, p_DefaultLangCode, p_UserId, NOW(),
          p_ThankYouUrl, p_EmailTo, p_FormHookControl, p_CssFile);
  SET v_FormId = LAST_INSERT_ID();
  SELECT v_FormId;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_AddString(p_FormId INT, p_IDName VARCHAR(50), p_LangCode VARCHAR(6), p_Text TEXT, p_Help TEXT)
BEGIN
  INSERT INTO belmerix_FormStrings (FormId, IDName, LangCode, Text, Help)
  VALUES (p_FormId, p_IDName, p_LangCode, p_Text, p_Help)
  ON DUPLICATE KEY UPDATE Text = p_Text, Help = p_Help;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_DeleteString(p_FormId INT, p_IDName VARCHAR(50), p_LangCode VARCHAR(6))
BEGIN
  DELETE FROM belmerix_FormStrings WHERE FormId = p_FormId AND IDName = p_IDName AND LangCode = p_LangCode;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_AddGroup(p_FormId INT, p_GroupIdName VARCHAR(50), p_GroupControlName VARCHAR(50), p_GroupNo INT)
BEGIN
  DECLARE v_GroupId INT;
  INSERT INTO belmerix_FormGroups (FormId, GroupIdName, GroupControlName, GroupNo)
  VALUES (p_FormId, p_GroupIdName, p_GroupControlName, p_GroupNo);
  SET v_GroupId = LAST_INSERT_ID();
  SELECT v_GroupId;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_AddQuestion(p_GroupId INT, p_QuestionIdName VARCHAR(50), p_DisplayStyle VARCHAR(50),
  p_Required BOOLEAN, p_DNNProperty VARCHAR(60), p_DefaultValue TEXT, p_QuestionControlName VARCHAR(50),
  p_QuestionTypeName VARCHAR(50), p_QuestionNo INT)
BEGIN
  DECLARE v_QuestionId INT;
  INSERT INTO belmerix_Questions (GroupId, QuestionIdName, DisplayStyle, Required, DNNProperty, DefaultValue,
                                  QuestionControlName, QuestionTypeName, QuestionNo)
  VALUES (p_GroupId, p_QuestionIdName, IFNULL(p_DisplayStyle, ''), p_Required, IFNULL(p_DNNProperty, ''), p_DefaultValue,
          p_QuestionControlName, p_QuestionTypeName, p_QuestionNo);
  SET v_QuestionId = LAST_INSERT_ID();
  SELECT v_QuestionId;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_AddQuestionOption(p_QuestionId INT, p_QuestionOptionIdName VARCHAR(50),
  p_QuestionOption VARCHAR(50), p_Specify BOOLEAN, p_Checked BOOLEAN, p_Javascript TEXT)
BEGIN
  INSERT INTO belmerix_QuestionOptions (QuestionId, QuestionOptionIdName, QuestionOption, Specify, Checked, Javascript)
  VALUES (p_QuestionId, IFNULL(p_QuestionOptionIdName, ''), IFNULL(p_QuestionOption, ''), p_Specify, p_Checked, p_Javascript);
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_AddQuestionDepend(p_QuestionId INT, p_DependsOnQuestionIdName VARCHAR(50),
  p_ComparisonType VARCHAR(5), p_ComparisonOperator VARCHAR(5), p_ComparisonValue VARCHAR(50))
BEGIN
  INSERT INTO belmerix_QuestionDepends (QuestionId, DependsOnQuestionIdName, ComparisonType, ComparisonOperator, ComparisonValue)
  VALUES (p_QuestionId, p_DependsOnQuestionIdName, IFNULL(p_ComparisonType, ''), IFNULL(p_ComparisonOperator, ''), IFNULL(p_ComparisonValue, ''));
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_AddResultSet(p_FormIdName VARCHAR(50), p_PortalId INT, p_UserId INT,
  p_UserName VARCHAR(256), p_LangCode VARCHAR(6), p_Validates BOOLEAN, p_Authorised BOOLEAN, p_IPaddress VARCHAR(20), p_Action VARCHAR(50))
BEGIN
  DECLARE v_ResultSetId INT;
  INSERT INTO belmerix_ResultSets (FormId, FormIdName, PortalId, UserId, UserName, LangCode, Validates, Authorised,
                                   IPaddress, Action, ResultTime, Deleted)
  VALUES (IFNULL((SELECT MAX(FormId) FROM belmerix_Forms WHERE FormIdName = p_FormIdName), 0), p_FormIdName, p_PortalId,
          p_UserId, IFNULL(p_UserName, ''), IFNULL(p_LangCode, ''), p_Validates, p_Authorised, IFNULL(p_IPaddress, ''),
          IFNULL(p_Action, ''), NOW(), 0);
  SET v_ResultSetId = LAST_INSERT_ID();
  SELECT v_ResultSetId;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_AddResult(p_ResultSetId INT, p_GroupIdName VARCHAR(50), p_QuestionIdName VARCHAR(50),
  p_OptionIdName VARCHAR(50), p_val TEXT)
BEGIN
  INSERT INTO belmerix_Results (ResultSetId, GroupIdName, QuestionIdName, QuestionOptionIdName, ResultValue)
  VALUES (p_ResultSetId, p_GroupIdName, p_QuestionIdName, IFNULL(p_OptionIdName, ''), p_val);
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_DeleteResultSet(p_ResultSetId INT)
BEGIN
  DELETE FROM belmerix_Results WHERE ResultSetId = p_ResultSetId;
  DELETE FROM belmerix_ResultSets WHERE ResultSetId = p_ResultSetId;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_Form_SetResultSetDeletedFlag(p_ResultSetId INT, p_Deleted BOOLEAN)
BEGIN
  UPDATE belmerix_ResultSets SET Deleted = p_Deleted WHERE ResultSetId = p_ResultSetId;
END //

DELIMITER ;
