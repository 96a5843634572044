CREATE TABLE Customers (
	CustomerID nchar(5) NOT NULL PRIMARY KEY,
	CompanyName nvarchar(40) NOT NULL,
	ContactName nvarchar(30) NULL,
	City nvarchar(15) NULL,
	Region nvarchar(15) NULL
);
