-- Stand-in for the tables of the product's other modules that the penalty setup reads: the customer tables named by PenaltyInfo (src/Billing.config) and the formula handler registry.
CREATE TABLE Account (
	AccountKey INTEGER PRIMARY KEY,
	AccountNumber TEXT,
	AccountType TEXT
);
INSERT INTO Account (AccountKey, AccountNumber, AccountType) VALUES
	(1, 'A-1001', 'Residential'),
	(2, 'A-1002', 'Commercial'),
	(3, 'A-1003', 'Residential'),
	(4, 'A-1004', 'Industrial'),
	(5, 'A-1005', 'Government');

CREATE TABLE Address (
	AddressKey INTEGER PRIMARY KEY,
	AccountKey INTEGER,
	City TEXT,
	State TEXT
);
INSERT INTO Address (AddressKey, AccountKey, City, State) VALUES
	(1, 1, 'Sacramento', 'CA'),
	(2, 2, 'Austin', 'TX'),
	(3, 3, 'Fresno', 'CA'),
	(4, 4, 'Albany', 'NY'),
	(5, 5, 'Salem', 'OR');

CREATE TABLE Service (
	ServiceKey INTEGER PRIMARY KEY,
	AccountKey INTEGER,
	ServiceName TEXT
);
INSERT INTO Service (ServiceKey, AccountKey, ServiceName) VALUES
	(1, 1, 'Electric'),
	(2, 1, 'Water'),
	(3, 2, 'Electric'),
	(4, 3, 'Gas'),
	(5, 4, 'Sewer');

CREATE TABLE Meter (
	MeterKey INTEGER PRIMARY KEY,
	ServiceKey INTEGER,
	Meter TEXT,
	MeterUOM TEXT
);
INSERT INTO Meter (MeterKey, ServiceKey, Meter, MeterUOM) VALUES
	(1, 1, 'Electric Meter', 'kWh'),
	(2, 3, 'Electric Meter', 'MWh'),
	(3, 2, 'Water Meter', 'Gallon'),
	(4, 2, 'Water Meter', 'CCF'),
	(5, 4, 'Gas Meter', 'Therm'),
	(6, 4, 'Gas Meter', 'CCF'),
	(7, 1, 'Electric Meter', 'kWh');

CREATE TABLE FormulaHandler (
	FormulaHandlerKey INTEGER PRIMARY KEY,
	Moniker TEXT,
	EventName TEXT,
	DisplayName TEXT
);
INSERT INTO FormulaHandler (FormulaHandlerKey, Moniker, EventName, DisplayName) VALUES
	(2, 'Welririx.Billing.PenaltyTableFrequency', 'PenaltyTableFrequencyValueFormula', 'Prime Rate Plus Two'),
	(3, 'Welririx.Billing.PenaltyTableFrequency', 'PenaltyTableFrequencyValueFormula', 'Daily Compound'),
	(4, 'Welririx.Billing.PenaltyTableFrequency', 'PenaltyTableFrequencyValueFormula', 'Tiered Balance');
