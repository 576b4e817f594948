-- Schema of PresetData.db, the empty database copied to the user's Data.db on first start.
-- Built with: sqlite3 PresetData.db < PresetData.sql
-- Ids are assigned by the program. The seven WorkItems rating and effort columns are INTEGER, as
-- DatabaseManager.Upgrade expects.
CREATE TABLE "Sequences"  ("Id" INTEGER NOT NULL PRIMARY KEY, "Prefix" TEXT(4) NOT NULL, "Digits" INTEGER NOT NULL);
CREATE TABLE "Settings"   ("Id" INTEGER NOT NULL PRIMARY KEY, "Name" TEXT(64) NOT NULL, "ObjectId" INTEGER NULL, "Value" TEXT(1024) NULL);
CREATE TABLE "Views"      ("Id" INTEGER NOT NULL PRIMARY KEY, "Name" TEXT(64) NOT NULL, "Filter" TEXT(1024) NULL,
                           "QuickFilter" TEXT(1024) NULL, "ColumnGrouping" TEXT(32) NULL, "RowGrouping" TEXT(32) NULL);
CREATE TABLE "Tags"       ("Id" INTEGER NOT NULL PRIMARY KEY, "Name" TEXT(32) NOT NULL,
                           "Highlight" BOOLEAN NOT NULL DEFAULT 0, "System" BOOLEAN NOT NULL DEFAULT 0);
CREATE TABLE "WorkItemStates" ("Id" INTEGER NOT NULL PRIMARY KEY, "Name" TEXT(32) NOT NULL, "Order" INTEGER NOT NULL,
                           "ColorR" INTEGER NOT NULL, "ColorG" INTEGER NOT NULL, "ColorB" INTEGER NOT NULL,
                           "Type" INTEGER NOT NULL);
CREATE TABLE "WorkItemTypes" ("Id" INTEGER NOT NULL PRIMARY KEY, "Name" TEXT(32) NOT NULL,
                           "SequenceId" INTEGER NOT NULL REFERENCES "Sequences"("Id") DEFERRABLE INITIALLY DEFERRED,
                           "ColorR" INTEGER NOT NULL, "ColorG" INTEGER NOT NULL, "ColorB" INTEGER NOT NULL,
                           "Level" INTEGER NOT NULL, "BorderThickness" REAL NOT NULL);
CREATE TABLE "WorkItems"  ("Id" INTEGER NOT NULL PRIMARY KEY, "Title" TEXT(256) NOT NULL,
  "SequenceId" INTEGER NOT NULL REFERENCES "Sequences"("Id") DEFERRABLE INITIALLY DEFERRED,
  "Number" INTEGER NOT NULL,
  "TypeId"  INTEGER NOT NULL REFERENCES "WorkItemTypes"("Id") DEFERRABLE INITIALLY DEFERRED,
  "Description" TEXT(1024) NULL,
  "Urgency" INTEGER NULL, "Importance" INTEGER NULL, "Need" INTEGER NULL,
  "EffortMin" INTEGER NULL, "EffortMax" INTEGER NULL,
  "StateId" INTEGER NOT NULL REFERENCES "WorkItemStates"("Id") DEFERRABLE INITIALLY DEFERRED,
  "StartDate" DATETIME NULL, "EndDate" DATETIME NULL, "DueDate" DATETIME NULL, "ToDate" DATETIME NULL,
  "ParentsStartDate" DATETIME NULL, "ParentsEndDate" DATETIME NULL, "ParentsDueDate" DATETIME NULL,
  "DailyWindowStart" INTEGER NULL, "DailyWindowEnd" INTEGER NULL,
  "RecurrenceReference" TEXT(4) NULL, "RecurrencePattern" TEXT(256) NULL, "RecurrenceStartDateOffset" INTEGER NULL,
  "TotalOccurrences" INTEGER NULL, "CompletedOccurrences" INTEGER NULL, "SkippedOccurrences" INTEGER NULL,
  "RemainingOccurrences" INTEGER NULL,
  "ChildrenEffortMin" INTEGER NULL, "ChildrenEffortMax" INTEGER NULL,
  "RecordCreationDate" DATETIME NOT NULL, "RecordEditDate" DATETIME NOT NULL, "ExternalCode" TEXT(32) NULL);
CREATE TABLE "WorkItemLinks" ("Id" INTEGER NOT NULL PRIMARY KEY, "Type" INTEGER NOT NULL,
  "ParentId" INTEGER NOT NULL REFERENCES "WorkItems"("Id") ON DELETE CASCADE DEFERRABLE INITIALLY DEFERRED,
  "ChildId"  INTEGER NOT NULL REFERENCES "WorkItems"("Id") ON DELETE CASCADE DEFERRABLE INITIALLY DEFERRED);
CREATE TABLE "WorkItemTagLinks" ("Id" INTEGER NOT NULL PRIMARY KEY,
  "TagId"      INTEGER NOT NULL REFERENCES "Tags"("Id")      ON DELETE CASCADE DEFERRABLE INITIALLY DEFERRED,
  "WorkItemId" INTEGER NOT NULL REFERENCES "WorkItems"("Id") ON DELETE CASCADE DEFERRABLE INITIALLY DEFERRED);
