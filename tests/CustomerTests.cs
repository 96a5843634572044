// Runs against the stand-in server of stubs/; the tests share its database, so each uses its own
// CustomerIDs.
using System;
using System.Data;
using System.Linq;
using BS_Northwind.BusinessServices;
using Xunit;

/// <summary>
/// Each test saves its rows through Add or SaveData, then calls GetData again to check both the
/// returned message and what was stored.
/// </summary>
public class CustomerTests
{
	private Customer m_oCustomer = new Customer();

	/// <summary>
	/// Each call returns a new DataSet, so it reflects only saved data and not edits still pending
	/// in an earlier table.
	/// </summary>
	private DataTable GetTable() => m_oCustomer.GetData().Tables["Customer"];

	/// <summary>
	/// SingleOrDefault yields null when no row matches, which the tests use to confirm that a row
	/// is gone.
	/// </summary>
	private DataRow Find(DataTable oTable, string sCustomerID) =>
		oTable.Select("CustomerID = '" + sCustomerID + "'").SingleOrDefault();

	/// <summary>
	/// Appends each ID with a derived company name and null remaining fields, then saves every
	/// added row in one call.
	/// </summary>
	private string Add(params string[] aCustomerIDs)
	{
		DataTable oTable = GetTable();
		foreach (string sCustomerID in aCustomerIDs)
			oTable.Rows.Add(sCustomerID, "Company " + sCustomerID, null, null, null);
		return m_oCustomer.SaveData(oTable.DataSet);
	}

	[Fact]
	public void GetData_ReturnsCustomerTableSortedByCompanyName()
	{
		Add("GETZZ", "GETAA");
		DataTable oTable = GetTable();
		string[] aNames = oTable.Rows.Cast<DataRow>().Select(oRow => (string)oRow["CompanyName"]).ToArray();
		Assert.Equal("Customer", oTable.TableName);
		Assert.Contains("Company GETAA", aNames);
		Assert.Equal(aNames.OrderBy(sName => sName, StringComparer.Ordinal), aNames);
	}

	[Fact]
	public void SaveData_WritesAddedChangedAndDeletedRowsInOneCall()
	{
		Assert.Equal("2 Customer Records Were Updated", Add("SAVE1", "SAVE2"));
		DataTable oTable = GetTable();
		Find(oTable, "SAVE1")["City"] = "Berlin";
		Find(oTable, "SAVE1")["CustomerID"] = "SAVE4";
		Find(oTable, "SAVE2").Delete();
		oTable.Rows.Add("SAVE3", "Company SAVE3", null, null, null);
		// Counts one changed, one deleted and one added row; changing SAVE1's key is still a
		// single update.
		Assert.Equal("3 Customer Records Were Updated", m_oCustomer.SaveData(oTable.DataSet));
		oTable = GetTable();
		Assert.Equal("Berlin", Find(oTable, "SAVE4")["City"]);
		Assert.Null(Find(oTable, "SAVE1"));
		Assert.Null(Find(oTable, "SAVE2"));
		Assert.NotNull(Find(oTable, "SAVE3"));
	}

	[Fact]
	public void SaveData_RollsBackTheWholeCallWhenOneRowFails()
	{
		Add("DUPE1", "GONE1", "GONE2");
		// A duplicate CustomerID fails after the new row before it was written.
		string sMessage = Add("DUPE2", "DUPE1");
		Assert.StartsWith("Records were not updated", sMessage);
		Assert.Contains("UNIQUE constraint failed", sMessage);

		// An update of a row deleted meanwhile affects none, which the adapter refuses.
		DataTable oStale = GetTable();
		Find(oStale, "GONE1")["City"] = "Paris";
		Find(oStale, "GONE2")["City"] = "Paris";
		// This second copy deletes GONE2 and saves it, so oStale now holds an edit to a row that
		// no longer exists.
		DataTable oTable = GetTable();
		Find(oTable, "GONE2").Delete();
		m_oCustomer.SaveData(oTable.DataSet);
		Assert.StartsWith("Records were not updated", m_oCustomer.SaveData(oStale.DataSet));

		oTable = GetTable();
		Assert.Null(Find(oTable, "DUPE2"));
		// GONE1's edit came before GONE2's failing one in the same call, so its empty City shows
		// that edit was undone.
		Assert.Equal(DBNull.Value, Find(oTable, "GONE1")["City"]);
	}
}
