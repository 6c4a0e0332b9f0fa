-- The module's schema on PostgreSQL (in SQL Server's place): its two tables and one function per
-- procedure name that SqlDataProvider builds (owner "dbo.", no object qualifier). Needs the host's
-- tables (modules, babelfish).
CREATE SCHEMA IF NOT EXISTS dbo;

CREATE TABLE IF NOT EXISTS dbo.belverex_FormItems (
    FormItemID            serial PRIMARY KEY,
    ModuleID              int NOT NULL,
    FormItemType          int NOT NULL,
    FormItemRepeatColumns int,
    SortValue             int NOT NULL,
    FormItemRequired      boolean NOT NULL,
    FormItemOther         boolean,
    Width                 int,
    Height                int,
    FormItemLinkTarget    int,
    ValidationExpression  text
);

CREATE TABLE IF NOT EXISTS dbo.belverex_FormSubmissions (
    FormSubmissionID        serial PRIMARY KEY,
    ModuleID                int NOT NULL,
    FormSubmissionDate      timestamp NOT NULL,
    FormSubmission          text,
    FormSubmissionApproved  boolean NOT NULL,
    FormSubmissionIPAddress text,
    FormSubmissionLocale    text
);

-- Items and submissions as their infos' Fill reads them, with the module's portal.
CREATE OR REPLACE VIEW dbo.belverex_FormItemsView AS
    SELECT m.PortalID, i.* FROM dbo.belverex_FormItems i JOIN modules m ON m.ModuleID = i.ModuleID;
CREATE OR REPLACE VIEW dbo.belverex_FormSubmissionsView AS
    SELECT m.PortalID, s.* FROM dbo.belverex_FormSubmissions s JOIN modules m ON m.ModuleID = s.ModuleID;

-- Stores each BabelFish entry of an aquarium; a new text replaces the stored one. [PORTAL_ID] and
-- [FORM_ITEM_ID] become the item's portal and id.
CREATE OR REPLACE FUNCTION dbo.belverex_StoreAquarium(pFormItemID int, pAquarium text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO babelfish (portalid, locale, qualifier, stringkey, stringtext)
    SELECT replace(x.Portal, '[PORTAL_ID]', i.PortalID::text)::int, x.Locale,
           replace(x.Qualifier, '[FORM_ITEM_ID]', pFormItemID::text), x.StringKey, x.StringText
    FROM dbo.belverex_FormItemsView i,
         XMLTABLE('/Aquarium/BabelFish' PASSING XMLPARSE(DOCUMENT pAquarium)
                  COLUMNS Portal text PATH 'PortalID', Locale text PATH 'Locale', Qualifier text PATH 'Qualifier',
                          StringKey text PATH 'StringKey', StringText text PATH 'StringText') x
    WHERE i.FormItemID = pFormItemID
    ON CONFLICT (portalid, locale, qualifier, stringkey) DO UPDATE SET stringtext = EXCLUDED.stringtext;
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormItemGetByFormItemID(pFormItemID int) RETURNS SETOF dbo.belverex_FormItemsView LANGUAGE sql AS $$
    SELECT * FROM dbo.belverex_FormItemsView WHERE FormItemID = pFormItemID;
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormItemGetByModuleID(pModuleID int) RETURNS SETOF dbo.belverex_FormItemsView LANGUAGE sql AS $$
    SELECT * FROM dbo.belverex_FormItemsView WHERE ModuleID = pModuleID ORDER BY SortValue, FormItemID;
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormItemInsert(pModuleID int, pFormItemType int, pFormItemRepeatColumns int, pSortValue int,
    pFormItemRequired boolean, pFormItemOther boolean, pWidth int, pHeight int, pFormItemLinkTarget int, pValidationExpression text,
    pAquarium text) RETURNS int LANGUAGE plpgsql AS $$
DECLARE newID int;
BEGIN
    INSERT INTO dbo.belverex_FormItems (ModuleID, FormItemType, FormItemRepeatColumns, SortValue, FormItemRequired, FormItemOther,
                                        Width, Height, FormItemLinkTarget, ValidationExpression)
    VALUES (pModuleID, pFormItemType, pFormItemRepeatColumns, pSortValue, pFormItemRequired, pFormItemOther,
            pWidth, pHeight, pFormItemLinkTarget, pValidationExpression)
    RETURNING FormItemID INTO newID;
    PERFORM dbo.belverex_StoreAquarium(newID, pAquarium);
    RETURN newID;
END $$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormItemUpdate(pModuleID int, pFormItemID int, pFormItemType int, pFormItemRepeatColumns int,
    pSortValue int, pFormItemRequired boolean, pFormItemOther boolean, pWidth int, pHeight int, pFormItemLinkTarget int,
    pValidationExpression text, pAquarium text) RETURNS void LANGUAGE sql AS $$
    UPDATE dbo.belverex_FormItems SET ModuleID = pModuleID, FormItemType = pFormItemType, FormItemRepeatColumns = pFormItemRepeatColumns,
        SortValue = pSortValue, FormItemRequired = pFormItemRequired, FormItemOther = pFormItemOther, Width = pWidth, Height = pHeight,
        FormItemLinkTarget = pFormItemLinkTarget, ValidationExpression = pValidationExpression
    WHERE FormItemID = pFormItemID;
    SELECT dbo.belverex_StoreAquarium(pFormItemID, pAquarium);
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormItemDelete(pFormItemID int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM babelfish b USING dbo.belverex_FormItemsView i
    WHERE i.FormItemID = pFormItemID AND b.portalid = i.PortalID AND b.qualifier = 'belverex.Form.FormItem.' || pFormItemID;
    DELETE FROM dbo.belverex_FormItems WHERE FormItemID = pFormItemID;
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormItemGetNextSortValueByModuleID(pModuleID int) RETURNS int LANGUAGE sql AS $$
    SELECT COALESCE(MAX(SortValue), 0) + 1 FROM dbo.belverex_FormItems WHERE ModuleID = pModuleID;
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormItemRequire(pFormItemID int) RETURNS void LANGUAGE sql AS $$
    UPDATE dbo.belverex_FormItems SET FormItemRequired = true WHERE FormItemID = pFormItemID;
$$;

-- Numbers the item's module 1..n in sort order, so that each item has its own place.
CREATE OR REPLACE FUNCTION dbo.belverex_Renumber(pFormItemID int) RETURNS void LANGUAGE sql AS $$
    UPDATE dbo.belverex_FormItems t SET SortValue = o.Place
    FROM (SELECT FormItemID, row_number() OVER (ORDER BY SortValue, FormItemID) AS Place FROM dbo.belverex_FormItems
          WHERE ModuleID = (SELECT ModuleID FROM dbo.belverex_FormItems WHERE FormItemID = pFormItemID)) o
    WHERE t.FormItemID = o.FormItemID;
$$;

-- Swaps the item with its neighbour in sort order: -1 the one above, 1 the one below.
CREATE OR REPLACE FUNCTION dbo.belverex_FormItemMove(pFormItemID int, pDirection int) RETURNS void LANGUAGE sql AS $$
    SELECT dbo.belverex_Renumber(pFormItemID);
    UPDATE dbo.belverex_FormItems t SET SortValue = CASE WHEN t.FormItemID = pFormItemID THEN me.SortValue + sign(pDirection) ELSE me.SortValue END
    FROM dbo.belverex_FormItems me
    WHERE me.FormItemID = pFormItemID AND t.ModuleID = me.ModuleID
      AND (t.FormItemID = pFormItemID OR t.SortValue = me.SortValue + sign(pDirection))
      AND EXISTS (SELECT 1 FROM dbo.belverex_FormItems n WHERE n.ModuleID = me.ModuleID AND n.SortValue = me.SortValue + sign(pDirection));
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormItemMoveTop(pFormItemID int) RETURNS void LANGUAGE sql AS $$
    UPDATE dbo.belverex_FormItems t SET SortValue = (SELECT MIN(SortValue) - 1 FROM dbo.belverex_FormItems WHERE ModuleID = t.ModuleID)
    WHERE FormItemID = pFormItemID;
    SELECT dbo.belverex_Renumber(pFormItemID);
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormItemMoveBottom(pFormItemID int) RETURNS void LANGUAGE sql AS $$
    UPDATE dbo.belverex_FormItems t SET SortValue = (SELECT MAX(SortValue) + 1 FROM dbo.belverex_FormItems WHERE ModuleID = t.ModuleID)
    WHERE FormItemID = pFormItemID;
    SELECT dbo.belverex_Renumber(pFormItemID);
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormSubmissionGetByformSubmissionID(pFormSubmissionID int) RETURNS SETOF dbo.belverex_FormSubmissionsView LANGUAGE sql AS $$
    SELECT * FROM dbo.belverex_FormSubmissionsView WHERE FormSubmissionID = pFormSubmissionID;
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormSubmissionGetByModuleID(pModuleID int) RETURNS SETOF dbo.belverex_FormSubmissionsView LANGUAGE sql AS $$
    SELECT * FROM dbo.belverex_FormSubmissionsView WHERE ModuleID = pModuleID ORDER BY FormSubmissionDate, FormSubmissionID;
$$;

-- Current submissions are those on or after the date; public ones are the approved among them.
CREATE OR REPLACE FUNCTION dbo.belverex_FormSubmissionGetCurrentByModuleID(pModuleID int, pDate timestamp) RETURNS SETOF dbo.belverex_FormSubmissionsView LANGUAGE sql AS $$
    SELECT * FROM dbo.belverex_FormSubmissionsView WHERE ModuleID = pModuleID AND FormSubmissionDate >= pDate
    ORDER BY FormSubmissionDate, FormSubmissionID;
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormSubmissionGetPublicByModuleID(pModuleID int, pDate timestamp) RETURNS SETOF dbo.belverex_FormSubmissionsView LANGUAGE sql AS $$
    SELECT * FROM dbo.belverex_FormSubmissionGetCurrentByModuleID(pModuleID, pDate) WHERE FormSubmissionApproved;
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormSubmissionInsert(pModuleID int, pDate timestamp, pFormSubmission text, pApproved boolean,
    pIPAddress text, pLocale text) RETURNS int LANGUAGE sql AS $$
    INSERT INTO dbo.belverex_FormSubmissions (ModuleID, FormSubmissionDate, FormSubmission, FormSubmissionApproved, FormSubmissionIPAddress, FormSubmissionLocale)
    VALUES (pModuleID, pDate, pFormSubmission, pApproved, pIPAddress, pLocale) RETURNING FormSubmissionID;
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormSubmissionUpdate(pModuleID int, pFormSubmissionID int, pDate timestamp, pFormSubmission text,
    pApproved boolean, pIPAddress text, pLocale text) RETURNS void LANGUAGE sql AS $$
    UPDATE dbo.belverex_FormSubmissions SET ModuleID = pModuleID, FormSubmissionDate = pDate, FormSubmission = pFormSubmission,
        FormSubmissionApproved = pApproved, FormSubmissionIPAddress = pIPAddress, FormSubmissionLocale = pLocale
    WHERE FormSubmissionID = pFormSubmissionID;
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormSubmissionDelete(pFormSubmissionID int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM dbo.belverex_FormSubmissions WHERE FormSubmissionID = pFormSubmissionID;
$$;

CREATE OR REPLACE FUNCTION dbo.belverex_FormSubmissionDeleteAll(pModuleID int) RETURNS void LANGUAGE sql AS $$
    DELETE FROM dbo.belverex_FormSubmissions WHERE ModuleID = pModuleID;
$$;
