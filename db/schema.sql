-- SYTAREX.Data database schema: every table, view, function, procedure and role that the
-- library's code (src/) names, in its plainest working form. One batch; statements are
-- separated by GO lines. Everything lives in dbo.
--
-- Conventions taken from the code:
--   * Record keys are UUID nvarchar(48): DataEngine.NewUUID makes 41 characters and
--     DataEngine.IsUUID also accepts a 48-character form. TableSchema makes a UUID column the
--     primary key, and UpdateDataRow finds rows to update/delete by the primary key.
--   * Metadata tables are keyed by name (MDTables.TableName, MDFields.TableName+FieldName, ...):
--     their rows are saved through UpdateDataRow with the key read by CommandBehavior.KeyInfo.
--   * UpdateDataRow leaves DBNull columns out of an INSERT, so DEFAULTs apply to them.

-- ---------------------------------------------------------------------------------------------
-- Roles. UserIsAdmin checks DBAdmin (DataEngine.UserIsAdmin); TableGrid.ext.cs offers the
-- system saved filters to AdminSystemFilters.
-- ---------------------------------------------------------------------------------------------
CREATE ROLE DBAdmin
GO
CREATE ROLE AdminSystemFilters
GO

-- DatabaseRoles: one row per database role, first column name.
-- Read by DataEngine.DatabaseRoles ("select name from DatabaseRoles order by Name") and
-- DataEngine.AllRoles ("select * from DatabaseRoles order by name", reads column 0).
CREATE VIEW DatabaseRoles AS
SELECT name FROM sys.database_principals WHERE type = 'R'
GO

-- ---------------------------------------------------------------------------------------------
-- Metadata
-- ---------------------------------------------------------------------------------------------

-- MDTables: one row per table, VTable or view described by metadata.
-- Read by MetadataTable.Load / MetadataTable.MetadataLoad / MetadataSave
-- (src/Data/MetadataTable.cs), MetadataCache.LoadTableMetadata and
-- SyncTableMetadata (which inserts only TableName, Caption, Singular, Plural), and
-- EditMetadata (tree, VTable creation by cloning the row).
-- Load casts GridAutoFetch with (bool) directly, so it cannot be NULL.
CREATE TABLE MDTables (
    TableName               nvarchar(128)   NOT NULL PRIMARY KEY,
    Caption                 nvarchar(255)   NULL,
    CaptionFormat           nvarchar(255)   NULL,
    CaptionFieldName        nvarchar(128)   NULL,
    Description             nvarchar(max)   NULL,
    Singular                nvarchar(255)   NULL,
    Plural                  nvarchar(255)   NULL,
    ViewName                nvarchar(128)   NULL,
    GridCriteria            nvarchar(max)   NULL,   -- Field=Value pairs separated by ";", e.g. "Status=Open;Owner!=Bob"
    StateMachine            nvarchar(max)   NULL,   -- XML (StateMachineXml)
    GridAutoFetch           bit             NOT NULL DEFAULT 0,
    SumFields               nvarchar(1000)  NULL,   -- comma separated field names
    ActionRoles             nvarchar(max)   NULL,   -- "Action1:role1,role2;Action2:role1"
    RecordDetailFormProgID  nvarchar(255)   NULL,
    PhysicalTableName       nvarchar(128)   NULL,
    PhysicalTableFilter     nvarchar(max)   NULL,   -- a where clause on the physical table
    VTableNameColumn        nvarchar(128)   NULL,
    ParseFormat             nvarchar(1000)  NULL,
    SecondaryKeyField       nvarchar(128)   NULL,
    ImageKey                nvarchar(128)   NULL,   -- MDImageList.ImageKey
    GroupColumns            nvarchar(1000)  NULL    -- comma separated column names (GroupBy)
)
GO

-- MDFields: one row per field of a metadata table.
-- Read by the MetadataField constructor, MetadataField.MetadataLoad / MetadataSave
-- (src/Data/MetadataField.cs), MetadataTable (PCache.Select sorted by Ordinal),
-- SecondaryKeyConverter, MetadataCache.SyncTableMetadata (inserts only TableName, FieldName,
-- Caption) and EditMetadata (Ordinal renumbering: -1 for UUID, 1.., 1000 for hidden fields).
-- EditMetadata.UpdateTableOrdinals tests "ShowColumn!=1 and ShowFilter!=1", which never
-- matches NULL, so those two flags are NOT NULL DEFAULT 0.
CREATE TABLE MDFields (
    TableName       nvarchar(128)   NOT NULL,
    FieldName       nvarchar(128)   NOT NULL,
    Ordinal         int             NULL,
    Caption         nvarchar(255)   NULL,
    Description     nvarchar(max)   NULL,
    PickList        nvarchar(max)   NULL,
    DefaultValue    nvarchar(255)   NULL,   -- text, or %useruuid%, %usermame%, %userfullname%, %useremail%, %now%
    GridFormat      nvarchar(50)    NULL,
    Required        bit             NULL,
    ShowFilter      bit             NOT NULL DEFAULT 0,
    ShowColumn      bit             NOT NULL DEFAULT 0,
    FormFieldType   nvarchar(255)   NULL,   -- type name, possibly ",Assembly" suffixed
    ExtMetadata     nvarchar(max)   NULL,   -- parameter dictionary text
    AlwaysSelect    bit             NULL,
    ImportMap       nvarchar(255)   NULL,
    ReadOnly        bit             NULL,
    Equation        nvarchar(max)   NULL,
    RetainValue     bit             NULL,
    LogEdits        bit             NULL,
    PRIMARY KEY (TableName, FieldName)
)
GO

-- MDParameters: named settings (e.g. the Notification SMTP settings read through
-- GetParameterValue). EditParameters (src/DataUI/MetadataEditors/EditParameters.Designer.cs)
-- binds "select * from MDParameters" to a grid, adds rows as { Name, Value } by position and
-- saves them with UpdateDataTable, so Name comes first and is the key.
CREATE TABLE MDParameters (
    Name    nvarchar(128)   NOT NULL PRIMARY KEY,
    Value   nvarchar(max)   NULL
)
GO

-- MDFunctionRoles: roles allowed to run each named function.
-- Read and written by EditFunctionRoles (src/DataUI/MetadataEditors/EditFunctionRoles.cs):
-- insert (FunctionName), update Roles (the role list control's SelectedRoles string), delete.
CREATE TABLE MDFunctionRoles (
    FunctionName    nvarchar(128)   NOT NULL PRIMARY KEY,
    Roles           nvarchar(max)   NULL    -- comma separated role names
)
GO

-- MDImageList: images keyed by name (MDTables.ImageKey refers to them).
-- Read by EditMetaImageList and MetaImageListItem (src/DataUI/MetadataEditors/EditMetaImageList.cs,
-- src/DataUI/MetaImageListItem.cs): ImageKey as string, ImageValue cast to byte[]; renamed
-- with "update MDImageList set ImageKey=...".
CREATE TABLE MDImageList (
    ImageKey    nvarchar(128)   NOT NULL PRIMARY KEY,
    ImageValue  varbinary(max)  NULL
)
GO

-- MDPCache: the tables held in the persistent cache and when they last changed.
-- EditMetadata runs "update MDPCache set Modified = SYSDATETIME()" to force a refresh and
-- PersistantCache.AddTableToPCache / RemoveTableFromPCache add and remove table names.
CREATE TABLE MDPCache (
    TableName   nvarchar(128)   NOT NULL PRIMARY KEY,
    Modified    datetime        NOT NULL DEFAULT GETDATE()
)
GO

-- iMDSavedQueries: the system saved filters of a TableGrid (src/DataUI/TableGrid.ext.cs,
-- src/DataUI/frmFilterDelete.Designer.cs): insert (TableName, FilterName, Xml), read ordered by
-- FilterName, deleted by TableName and lower(FilterName).
CREATE TABLE iMDSavedQueries (
    TableName   nvarchar(128)   NOT NULL,
    FilterName  nvarchar(255)   NOT NULL,
    Xml         nvarchar(max)   NULL,     -- <SavedView> XML
    PRIMARY KEY (TableName, FilterName)
)
GO

-- ---------------------------------------------------------------------------------------------
-- Event log
-- ---------------------------------------------------------------------------------------------

-- EventLog: comments logged against a record. DataBinder.Update (src/Data/DataBinder.cs) calls
-- AdvancedDataEngine.EventLogAddComment(uuid, "Record Updated", text) with the changes of the
-- LogEdits fields; RecordUUID is that record's UUID. DeleteRelatedRecords removes them.
CREATE TABLE EventLog (
    UUID        nvarchar(48)    NOT NULL PRIMARY KEY,
    RecordUUID  nvarchar(48)    NOT NULL,
    Title       nvarchar(255)   NULL,
    Comment     nvarchar(max)   NULL,
    UserName    nvarchar(128)   NULL,
    Created     datetime        NOT NULL DEFAULT GETDATE()
)
GO

-- ---------------------------------------------------------------------------------------------
-- Contacts, employees and users
-- ---------------------------------------------------------------------------------------------

-- Contacts: people and companies. Read through vwContacts (ContactPicker), vwREFEmployees
-- (EmployeePicker, EmployeeList) and UserInfo; DataEngine's common query caches for
-- vwREFEmployees and UserInfo both name Contacts as their dependent table.
-- EmployeeType: 1 = active employee, 2 = inactive employee, NULL = not an employee
-- (EmployeeListViewItem casts it with (int)). UserName is the SQL user name of a contact who
-- logs in (SqlUserNamePicker lists those names).
CREATE TABLE Contacts (
    UUID            nvarchar(48)    NOT NULL PRIMARY KEY,
    FullName        nvarchar(255)   NULL,
    Company         nvarchar(255)   NULL,
    EMail           nvarchar(255)   NULL,
    PhoneBusiness   nvarchar(50)    NULL,
    PhoneFAX        nvarchar(50)    NULL,
    AddressBusiness nvarchar(max)   NULL,
    EmployeeType    int             NULL,
    UserName        nvarchar(128)   NULL
)
GO

-- vwContacts: ContactPicker's default ContactsTableName (src/DataUI/Pickers/ContactPicker.cs):
-- "select * from vwContacts where UUID=@UUID"; reads UUID, FullName, Company (label
-- "FullName @ Company" since there is no Label column) and eMail.
CREATE VIEW vwContacts AS
SELECT UUID, FullName, Company, EMail, PhoneBusiness, PhoneFAX, AddressBusiness, EmployeeType, UserName
FROM Contacts
GO

-- vwREFEmployees: DataEngine's common query "select * from vwREFEmployees order by
-- EmployeeType, FullName" (cache key vwREFEmpoloyees), read by EmployeePicker and EmployeeList:
-- UUID (string), FullName (string), EmployeeType ((int) cast, so never NULL here), email,
-- AddressBusiness, PhoneBusiness, PhoneFAX.
CREATE VIEW vwREFEmployees AS
SELECT UUID, FullName, EmployeeType, EMail, AddressBusiness, PhoneBusiness, PhoneFAX, Company, UserName
FROM Contacts
WHERE EmployeeType IS NOT NULL
GO

-- UserInfo: the user UUID, full name and e-mail for a SQL user name (AdvancedDataEngine.UserUUID,
-- UserFullName, UserEMail, GetUserFullNameUUID; MetadataCache's %useruuid%, %userfullname%,
-- %useremail% defaults). DataEngine caches "select * from UserInfo" with Contacts as its
-- dependent table, so it is a view over Contacts.
CREATE VIEW UserInfo AS
SELECT UUID, UserName, FullName, EMail
FROM Contacts
WHERE UserName IS NOT NULL
GO

-- ---------------------------------------------------------------------------------------------
-- Record trees (src/DataUI/RecordTree.cs)
-- ---------------------------------------------------------------------------------------------

-- PCFolders: the folder tree of frmFolderMove's RecordTree (TableName "PCFolders", ViewName
-- "vwPCTree"). RecordTree inserts UUID, Caption, UUIDParent (NULL = top level), RecordTable, and
-- updates Caption and UUIDParent by UUID.
CREATE TABLE PCFolders (
    UUID        nvarchar(48)    NOT NULL PRIMARY KEY,
    UUIDParent  nvarchar(48)    NULL,
    Caption     nvarchar(255)   NULL,
    RecordTable nvarchar(128)   NULL    -- table of the node's detail record, or PCFolders for a folder
)
GO

-- vwPCTree: what RecordTree reads ("select * from vwPCTree where UUIDParent is null / =
-- @UUIDParent order by Caption"). NumChildren is the child count RecordTreeNode keeps
-- (RecordTree.CanDeleteFolder, AddRecordNode's NumChildren++).
CREATE VIEW vwPCTree AS
SELECT f.UUID, f.UUIDParent, f.Caption, f.RecordTable,
       (SELECT COUNT(*) FROM PCFolders c WHERE c.UUIDParent = f.UUID) AS NumChildren
FROM PCFolders f
GO

-- ComponentTree: the component tree that RecordTree.DeepCloneNode copies (TableSchema
-- "ComponentTree"; writes UUID, UUIDParent, Caption, RecordTable). A node whose RecordTable is
-- not "ComponentTree" has one detail row with the same UUID in that table.
CREATE TABLE ComponentTree (
    UUID        nvarchar(48)    NOT NULL PRIMARY KEY,
    UUIDParent  nvarchar(48)    NULL,
    Caption     nvarchar(255)   NULL,
    RecordTable nvarchar(128)   NULL
)
GO

-- GetComponentTree(@UUID): the ComponentTree subtree under and including @UUID, Level 0 for
-- that node. RecordTree.DeepCloneNode: "SELECT * FROM GetComponentTree(@UUID) ORDER BY Level",
-- reads UUID, UUIDParent, Caption, RecordTable, Level.
CREATE FUNCTION GetComponentTree(@UUID nvarchar(48))
RETURNS TABLE
AS
RETURN
    WITH tree AS (
        SELECT UUID, UUIDParent, Caption, RecordTable, 0 AS Level
        FROM ComponentTree
        WHERE UUID = @UUID
        UNION ALL
        SELECT c.UUID, c.UUIDParent, c.Caption, c.RecordTable, t.Level + 1
        FROM ComponentTree c
        INNER JOIN tree t ON c.UUIDParent = t.UUID
    )
    SELECT UUID, UUIDParent, Caption, RecordTable, Level FROM tree
GO

-- vwComponentTree: what a RecordTree on ComponentTree reads (ViewName), as vwPCTree.
CREATE VIEW vwComponentTree AS
SELECT f.UUID, f.UUIDParent, f.Caption, f.RecordTable,
       (SELECT COUNT(*) FROM ComponentTree c WHERE c.UUIDParent = f.UUID) AS NumChildren
FROM ComponentTree f
GO

-- Components: a detail table of ComponentTree, one row per node whose RecordTable is
-- "Components", keyed by the node's UUID (RecordTree's AddRecord and DeepCloneNode).
CREATE TABLE Components (
    UUID        nvarchar(48)    NOT NULL PRIMARY KEY,
    PartNumber  nvarchar(50)    NULL,
    Quantity    int             NULL
)
GO

-- ---------------------------------------------------------------------------------------------
-- Gantt chart (src/DataUI/GanttChart)
-- ---------------------------------------------------------------------------------------------

-- ResourceAllocation: bookings of a resource. Gantt.AddEvent writes UUIDResource, DateStart and
-- DateEnd (DateTime.Today) into a new row, Gantt.DeleteEvent deletes by UUID; the other columns
-- are those of Gantt.BlankEventsDataTable. Color holds what the bound GanttColorPicker's Value
-- gives: its text, i.e. the REFResourceAllocation.Category chosen.
CREATE TABLE ResourceAllocation (
    UUID            nvarchar(48)    NOT NULL PRIMARY KEY,
    UUIDResource    nvarchar(48)    NULL,
    Summary         nvarchar(255)   NULL,
    DateStart       datetime        NULL,
    DateEnd         datetime        NULL,
    Color           nvarchar(100)   NULL,
    Tentative       bit             NULL,
    Description     nvarchar(max)   NULL
)
GO

-- REFResourceAllocation: booking categories and their colours. GanttColorPicker reads
-- PCache.Select("REFResourceAllocation", "", "Category"): Category as text, Color through
-- SafeDataCaster.ToColor, so Color is stored as an int ARGB value (Color.ToArgb / Color.FromArgb).
CREATE TABLE REFResourceAllocation (
    UUID        nvarchar(48)    NOT NULL PRIMARY KEY,
    Category    nvarchar(100)   NULL,
    Color       int             NULL
)
GO

-- ---------------------------------------------------------------------------------------------
-- DeleteRelatedRecords(@UUID): run by DataEngine.DeleteRecord after deleting a record by UUID;
-- removes the rows of this schema that belong to that record.
-- ---------------------------------------------------------------------------------------------
CREATE PROCEDURE DeleteRelatedRecords
    @UUID nvarchar(48)
AS
BEGIN
    DELETE FROM EventLog WHERE RecordUUID = @UUID;
    DELETE FROM ComponentTree WHERE UUIDParent = @UUID;
    DELETE FROM PCFolders WHERE UUIDParent = @UUID;
    DELETE FROM ResourceAllocation WHERE UUIDResource = @UUID;
END
GO
