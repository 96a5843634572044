/*
 * Fetches the Customer table with GetData and appends new rows to that same table, so passing its
 * DataSet back to SaveData sends exactly those rows. It then prints SaveData's message and reads
 * the table again to print the stored rows.
 */
#:project ../src/BS_Northwind.csproj
#nullable disable
// Adds three customers through SaveData, then lists every customer that GetData returns.
using System;
using System.Data;
using BS_Northwind.BusinessServices;

Customer oCustomer = new Customer();
DataTable oTable = oCustomer.GetData().Tables["Customer"];
// Values go in the table's column order, with the CustomerID first and the company name second.
oTable.Rows.Add("WOLZA", "Wolski Zajazd", "Zbyszek Piestrzeniewicz", "Warszawa", null);
oTable.Rows.Add("ALFKI", "Alfreds Futterkiste", "Maria Anders", "Berlin", null);
oTable.Rows.Add("LAZYK", "Lazy K Kountry Store", "John Steel", "Walla Walla", "WA");
Console.WriteLine(oCustomer.SaveData(oTable.DataSet));

foreach (DataRow oRow in oCustomer.GetData().Tables["Customer"].Rows)
	Console.WriteLine(string.Join(" | ", oRow.ItemArray));
