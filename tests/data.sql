-- The tests' rows: ../test.sh puts them into the table in place of whatever it held.
DELETE FROM ED_EMPLOYEE;
INSERT INTO ED_EMPLOYEE VALUES (1, 'E001', 'jnovak', 'Jan Novák', 'Jan', 'Novák', 'jan.novak@example.cz', 'P1', 'Programátor', 'D1', 'Vývoj', 'L1', 'Praha');
INSERT INTO ED_EMPLOYEE VALUES (2, 'E002', 'pdvorak', 'Petr Dvořák', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL);
INSERT INTO ED_EMPLOYEE VALUES (3, 'E003', 'jnovakova', 'Jana Novakova', 'Jana', 'Novakova', NULL, NULL, NULL, 'D2', 'Provoz', NULL, NULL);
