-- Tables read by CyraLix (Program.Main) in the database quaravio_courier.
CREATE DATABASE IF NOT EXISTS quaravio_courier;
USE quaravio_courier;

-- One row per incoming parcel; PRINT_DATE stays NULL until it is collected.
CREATE TABLE IF NOT EXISTS COURIER_INCOMING_MASTER (
    IID            INT AUTO_INCREMENT PRIMARY KEY,
    ENTRY_DATE     DATETIME NOT NULL,
    RECEIVER_NAME  VARCHAR(100),
    RECEIVER_Email VARCHAR(100) NULL,
    DIV_DEPT       VARCHAR(100),
    ACK_DATE       DATETIME NULL,
    COURIER_NO     VARCHAR(50),
    COURIER_Name   VARCHAR(100),
    PRINT_DATE     DATETIME NULL
);

-- Group rules: COMPANY_DIV, BRANCH_CODE and DEPT_CODE are regular expressions.
CREATE TABLE IF NOT EXISTS COURIER_DIV_DEPT_EMAIL (
    COMPANY_DIV VARCHAR(100),
    BRANCH_CODE VARCHAR(100),
    DEPT_CODE   VARCHAR(100) NULL,
    TO_EMAIL    VARCHAR(255)
);
