-- The unit catalogue that UnitConversionContext reads (Files/UnitConversionDb.db is built from this script).
-- value in the group's pivot unit = (CoefficientNumerator / CoefficientDenominator) * x + ConstantNumerator / ConstantDenominator
CREATE TABLE MeasurementSystem (MeasurementSystemId INTEGER PRIMARY KEY, Name TEXT NOT NULL);
CREATE TABLE ConvertibleGroup (ConvertibleGroupId INTEGER PRIMARY KEY, Name TEXT NOT NULL);
CREATE TABLE MeasurementUnit (MeasurementUnitId INTEGER PRIMARY KEY, IsPivotUnit INTEGER NOT NULL,
  UnitAbbreviation TEXT NOT NULL, Description TEXT NOT NULL, StringFormat TEXT NOT NULL,
  ConvertibleGroupId INTEGER NULL REFERENCES ConvertibleGroup, MeasurementSystemId INTEGER NOT NULL REFERENCES MeasurementSystem);
CREATE TABLE LinearConversion (LinearConversionId INTEGER PRIMARY KEY, MeasurementUnitId INTEGER NOT NULL REFERENCES MeasurementUnit,
  CoefficientNumerator REAL NOT NULL, CoefficientDenominator REAL NOT NULL, ConstantNumerator REAL NOT NULL, ConstantDenominator REAL NOT NULL);
CREATE TABLE PluralUnit (PluralUnitId INTEGER PRIMARY KEY, MeasurementUnitId INTEGER NOT NULL REFERENCES MeasurementUnit);
CREATE TABLE PluralUnitComponent (PluralUnitComponentId INTEGER PRIMARY KEY, MeasurementUnitId INTEGER NOT NULL REFERENCES MeasurementUnit,
  PluralUnitId INTEGER NOT NULL REFERENCES PluralUnit, IsNumeratorUnit INTEGER NOT NULL, UnitOrder INTEGER NOT NULL);

INSERT INTO MeasurementSystem VALUES (1, 'NA'), (2, 'Metric'), (3, 'English');
INSERT INTO ConvertibleGroup VALUES (1, 'Temperature'), (2, 'Pressure'), (3, 'Speed'), (4, 'Mass flow'), (5, 'Distance');
INSERT INTO MeasurementUnit VALUES
  (1, 0, 'NA', 'No unit', '{0:F2}', NULL, 1),
  (2, 0, 'rpm', 'Revolutions per minute', '{0:F0} rpm', NULL, 1),
  (3, 0, '%', 'Percent', '{0:F1} %', NULL, 1),
  (4, 0, 'V', 'Volt', '{0:F2} V', NULL, 1),
  (5, 1, 'degC', 'Degree Celsius', '{0:F1} degC', 1, 2),
  (6, 0, 'degF', 'Degree Fahrenheit', '{0:F1} degF', 1, 3),
  (7, 1, 'kPa', 'Kilopascal', '{0:F1} kPa', 2, 2),
  (8, 0, 'bar', 'Bar', '{0:F2} bar', 2, 2),
  (9, 0, 'psi', 'Pound per square inch', '{0:F2} psi', 2, 3),
  (10, 1, 'km/h', 'Kilometre per hour', '{0:F0} km/h', 3, 2),
  (11, 0, 'mph', 'Mile per hour', '{0:F0} mph', 3, 3),
  (12, 1, 'g/s', 'Gram per second', '{0:F2} g/s', 4, 2),
  (13, 0, 'lb/min', 'Pound per minute', '{0:F2} lb/min', 4, 3),
  (14, 1, 'km', 'Kilometre', '{0:F1} km', 5, 2),
  (15, 0, 'mi', 'Mile', '{0:F1} mi', 5, 3);
INSERT INTO LinearConversion VALUES
  (1, 5, 1, 1, 0, 1),
  (2, 6, 5, 9, -160, 9),
  (3, 7, 1, 1, 0, 1),
  (4, 8, 100, 1, 0, 1),
  (5, 9, 6.894757293168, 1, 0, 1),
  (6, 10, 1, 1, 0, 1),
  (7, 11, 1.609344, 1, 0, 1),
  (8, 12, 1, 1, 0, 1),
  (9, 13, 453.59237, 60, 0, 1),
  (10, 14, 1, 1, 0, 1),
  (11, 15, 1.609344, 1, 0, 1);
