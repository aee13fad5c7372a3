-- The empty database held in Default.tndx as TreNotes.tdb: every table and column that DataAccess names.
CREATE TABLE FileData (Version INTEGER, Password BLOB);
INSERT INTO FileData (Version, Password) VALUES (701, NULL);
CREATE TABLE FileValues (ValueCode INTEGER, ValueInt INTEGER, ValueText TEXT);
CREATE TABLE Categories (CategoryID INTEGER PRIMARY KEY, Name TEXT, Colour INTEGER);
CREATE TABLE Items (ItemID INTEGER PRIMARY KEY, Name TEXT, Priority INTEGER, Icon INTEGER, Colour INTEGER,
	Bold BOOLEAN, Italic BOOLEAN, ShowIcon BOOLEAN, StatusType INTEGER, AutoUpdate BOOLEAN,
	Progress INTEGER, TaskDate DATETIME, TaskDuration TEXT, DurationType INTEGER, ReminderDate DATETIME, Expanded BOOLEAN,
	ChildrenSort INTEGER, SortAscending BOOLEAN, CreatedTime DATETIME, CompletedTime DATETIME, Note TEXT,
	CategoryID INTEGER REFERENCES Categories (CategoryID) ON DELETE SET NULL);
CREATE TABLE Levels (ItemID INTEGER REFERENCES Items (ItemID) ON DELETE CASCADE, Level INTEGER, ListOrder INTEGER);
CREATE TABLE Links (LinkID INTEGER PRIMARY KEY, ItemID INTEGER REFERENCES Items (ItemID) ON DELETE CASCADE, Name TEXT,
	Type INTEGER, Link TEXT, LinkItemID INTEGER, OriginalFilename TEXT, ListOrder INTEGER);
CREATE TABLE Tags (TagID INTEGER PRIMARY KEY, Name TEXT);
CREATE TABLE ItemTags (ItemID INTEGER REFERENCES Items (ItemID) ON DELETE CASCADE,
	TagID INTEGER REFERENCES Tags (TagID) ON DELETE CASCADE);
CREATE TABLE SavedSearch (SearchID INTEGER PRIMARY KEY, SearchText TEXT, ItemType INTEGER);
CREATE TABLE ItemTemplates (TemplateID INTEGER PRIMARY KEY, TemplateName TEXT, NoteType INTEGER, Name TEXT,
	Priority INTEGER, Icon INTEGER, Colour INTEGER, Bold BOOLEAN, Italic BOOLEAN,
	ShowIcon BOOLEAN, StatusType INTEGER, AutoUpdate BOOLEAN, Progress INTEGER, TaskDate DATETIME,
	TaskDuration TEXT, DurationType INTEGER, Note TEXT, CategoryID INTEGER REFERENCES Categories (CategoryID) ON DELETE SET NULL);
CREATE TABLE TemplateTags (TemplateID INTEGER REFERENCES ItemTemplates (TemplateID) ON DELETE CASCADE,
	TagID INTEGER REFERENCES Tags (TagID) ON DELETE CASCADE);
