-- The view module's procedures, for MariaDB, over the tables that the form module writes
-- (001_belmerixDataForm/belmerix.Data.Form.sql); a form's portal and page come from the module that
-- holds it (the DNN stand-in's table Modules). Load after those two.

DELIMITER //

CREATE OR REPLACE PROCEDURE belmerix_Data_View_GetForm(p_FormIdName VARCHAR(50), p_PortalId INT)
BEGIN
  SELECT f.FormId, f.FormIdName, f.FormType, f.DefaultLangCode, m.TabID
    FROM belmerix_Forms f JOIN Modules m ON m.ModuleID = f.ModuleId
   WHERE f.FormIdName = p_FormIdName AND m.PortalID = p_PortalId ORDER BY f.FormId;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_View_GetForms(p_PortalId INT)
BEGIN
  SELECT f.FormId, f.FormIdName, f.FormType, f.DefaultLangCode, m.TabID
    FROM belmerix_Forms f JOIN Modules m ON m.ModuleID = f.ModuleId
   WHERE m.PortalID = p_PortalId ORDER BY f.FormIdName, f.FormId;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_View_GetFormDefinition(p_FormId INT)
BEGIN
  SELECT f.FormIdName, g.GroupIdName, q.QuestionIdName AS QuestionIDName, q.QuestionTypeName, q.QuestionNo
    FROM belmerix_Forms f JOIN belmerix_FormGroups g ON g.FormId = f.FormId JOIN belmerix_Questions q ON q.GroupId = g.GroupId
   WHERE f.FormId = p_FormId ORDER BY g.GroupNo, q.QuestionNo;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_View_GetStrings(p_FormId INT, p_DefaultLangCode VARCHAR(6))
BEGIN
  SELECT IDName, Text FROM belmerix_FormStrings WHERE FormId = p_FormId AND LangCode = p_DefaultLangCode ORDER BY IDName;
END //

-- The newest authorised set of a user in a form.
CREATE OR REPLACE PROCEDURE belmerix_Data_View_GetLastAuthorisedProfileResultSet(p_PortalId INT, p_FormIdName VARCHAR(50), p_UserId INT)
BEGIN
  SELECT ResultSetId, PortalId, FormIdName, UserId, UserName, ResultTime, Validates, Authorised
    FROM belmerix_ResultSets
   WHERE PortalId = p_PortalId AND FormIdName = p_FormIdName AND UserId = p_UserId AND Authorised = 1 AND Deleted = 0
   ORDER BY ResultTime DESC, ResultSetId DESC LIMIT 1;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_View_GetResultSet(p_ResultSetId INT, p_PortalId INT)
BEGIN
  SELECT ResultSetId, PortalId, FormIdName, UserId, UserName, ResultTime, Validates, Authorised
    FROM belmerix_ResultSets WHERE ResultSetId = p_ResultSetId AND PortalId = p_PortalId AND Deleted = 0;
END //

CREATE OR REPLACE PROCEDURE belmerix_Data_View_GetResultsForResultSetId(p_ResultSetId INT)
BEGIN
  SELECT QuestionIdName, QuestionOptionIdName AS QuestionOptionIDName, ResultValue
    FROM belmerix_Results WHERE ResultSetId = p_ResultSetId ORDER BY ResultId;
END //

DELIMITER ;
