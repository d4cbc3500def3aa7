-- The employees and the view ED_EMPLOYEE_VALID that the service reads. Plain SQL for Oracle and PostgreSQL.
CREATE TABLE ED_EMPLOYEE (
    employee_id NUMERIC PRIMARY KEY,
    employee_code VARCHAR(50) NOT NULL,
    authname VARCHAR(100) NOT NULL,
    name VARCHAR(200) NOT NULL,
    forename VARCHAR(100),
    surname VARCHAR(100),
    email VARCHAR(200),
    position_code VARCHAR(50),
    position_name VARCHAR(200),
    department_code VARCHAR(50),
    department_name VARCHAR(200),
    location_code VARCHAR(50),
    location_name VARCHAR(200)
);

CREATE VIEW ED_EMPLOYEE_VALID AS SELECT * FROM ED_EMPLOYEE;
