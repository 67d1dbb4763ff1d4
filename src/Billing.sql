-- The Billing schema of the penalty tables. PenaltyTableDetail reserves key 1 for the root of
-- every table's tree (PenaltyTableRootNode.BranchKey), so details start at 2.
-- Dates are stored as 'yyyy-MM-dd', booleans as 0/1, enums by name, except
-- PenaltyTableFrequency.FrequencyType: 'I' (initial) or 'R' (recurring).
-- Percentages are fractions (1 = 100%).
CREATE TABLE PenaltyCode (
	PenaltyCodeKey INTEGER PRIMARY KEY AUTOINCREMENT,
	Code TEXT NOT NULL,
	Description TEXT
);

CREATE TABLE PenaltyTable (
	PenaltyTableKey INTEGER PRIMARY KEY AUTOINCREMENT,
	PenaltyCodeKey INTEGER NOT NULL REFERENCES PenaltyCode (PenaltyCodeKey),
	EffectiveDate TEXT
);

CREATE TABLE PenaltyTableDetail (
	PenaltyTableDetailKey INTEGER PRIMARY KEY AUTOINCREMENT,
	PenaltyTableKey INTEGER REFERENCES PenaltyTable (PenaltyTableKey),
	Branch INTEGER,
	Node INTEGER,
	NodeName TEXT,
	NodeSource TEXT,
	NodeType TEXT,
	EffectiveDate TEXT,
	IsDailyInterest INTEGER,
	MaxAmount REAL,
	MinAmount REAL
);

-- The root of the trees: no table, no branch; it only holds key 1.
INSERT INTO PenaltyTableDetail (PenaltyTableDetailKey, PenaltyTableKey, Branch, Node, NodeName, NodeSource, NodeType)
VALUES (1, NULL, 0, 1, 'Root', '', 'NONE');

CREATE TABLE PenaltyTableFrequency (
	PenaltyTableFrequencyKey INTEGER PRIMARY KEY AUTOINCREMENT,
	PenaltyTableDetailKey INTEGER NOT NULL REFERENCES PenaltyTableDetail (PenaltyTableDetailKey),
	FrequencyType TEXT NOT NULL,
	NumberOfDays INTEGER,
	PenaltyPercentage REAL,
	FlatAmount REAL,
	PenaltyType TEXT,
	SortOrder INTEGER,
	FormulaHandlerKey INTEGER,
	FormulaDisplayName TEXT
);

CREATE TABLE LineItemSetup (
	LineItemSetupKey INTEGER PRIMARY KEY AUTOINCREMENT,
	PenaltyCodeKey INTEGER REFERENCES PenaltyCode (PenaltyCodeKey)
);

CREATE TABLE LineItemPenaltyStage (
	LineItemPenaltyStageKey INTEGER PRIMARY KEY AUTOINCREMENT,
	PenaltyTableFrequencyKey INTEGER REFERENCES PenaltyTableFrequency (PenaltyTableFrequencyKey)
);
