-- Test data for tests/run.sh: a user, a database with a few tables and an empty database.
DROP DATABASE IF EXISTS shop;
DROP DATABASE IF EXISTS db;
CREATE DATABASE shop;
CREATE DATABASE db;
CREATE USER IF NOT EXISTS 'qt'@'localhost' IDENTIFIED BY 'qtpass';
CREATE USER IF NOT EXISTS 'qt'@'127.0.0.1' IDENTIFIED BY 'qtpass';
GRANT ALL ON shop.* TO 'qt'@'localhost', 'qt'@'127.0.0.1';
GRANT ALL ON db.* TO 'qt'@'localhost', 'qt'@'127.0.0.1';
USE shop;
CREATE TABLE customers (
  id int unsigned NOT NULL AUTO_INCREMENT,
  age int NOT NULL,
  name varchar(45) NOT NULL,
  notes text NULL,
  balance decimal(10,2) NOT NULL,
  created datetime NOT NULL,
  updated datetime NULL,
  PRIMARY KEY (id)
);
INSERT INTO customers VALUES
  (1, -5, 'O''Brien \\ Co', NULL, 12.50, '2024-01-02 03:04:05', NULL),
  (2, 40, 'Ann', 'vip', 0.99, '2023-12-31 23:59:59', '2024-02-03 04:05:06');
CREATE TABLE orders (
  _id int unsigned NOT NULL AUTO_INCREMENT PRIMARY KEY,
  user__name varchar(20) NULL,
  total decimal(8,2) NULL
);
CREATE TABLE uploads (
  id int unsigned NOT NULL PRIMARY KEY,
  data blob NULL,
  active tinyint(1) NOT NULL,
  ratio double NOT NULL
);
INSERT INTO uploads VALUES (1, 0x00FF27, 1, 1.5), (2, NULL, 0, -0.25);
