/*
 * Loads customer rows sorted by company name into a DataSet and writes a caller's edits back
 * through one SqlDataAdapter. The constructor builds the select, update, insert and delete
 * commands once and binds them to a connection, then clears the field. GetData fills a table
 * through the select command. SaveData opens a fresh connection, moves the three write commands
 * onto it inside one transaction, and then commits or rolls back as a unit.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace BS_Northwind.BusinessServices
{
	public class Customer
	{
		private string m_sServer = "localhost";
		private string m_sDatabase = "northwind";
		private string m_sUsername = "sa";
		private string m_sPassword = "<password>";
		/// <summary>
		/// Holds the DataSet from the latest GetData call; each call replaces it.
		/// </summary>
		private DataSet m_oDS;
		private SqlConnection m_oCn;
		private SqlDataAdapter m_oDA;
		/// <summary>
		/// Table name used by both Fill and Update, so a DataSet passed to SaveData must contain a
		/// table of this name.
		/// </summary>
		private string m_sClassName = "Customer";

		public Customer()
		{
			this.InitializeConnection();

			string sSQL = "SELECT CustomerID, CompanyName, ContactName, City, Region " +
						   " FROM	Customers " +
						   " ORDER BY CompanyName ";

			SqlCommand oSelect = new SqlCommand(sSQL, m_oCn);
			oSelect.CommandType = CommandType.Text;


			sSQL = "UPDATE Customers " +
				   " SET CompanyName = @CompanyName , " +
					   "ContactName = @ContactName, " +
					   "City = @City, " +
					   "Region = @Region, " +
					   "CustomerID = @CustomerID " +
				   " WHERE CustomerID = @OriginalCustomerID ";


			SqlCommand oUpdate = new SqlCommand(sSQL, m_oCn);
			oUpdate.CommandType = CommandType.Text;

			SqlParameterCollection oUpdateParams = oUpdate.Parameters;
			// The last argument maps the parameter to a DataTable column, so the adapter copies
			// that row's value into it for every changed row.
			oUpdateParams.Add(new SqlParameter("@CompanyName", SqlDbType.NVarChar, 40, "CompanyName"));
			oUpdateParams.Add(new SqlParameter("@ContactName", SqlDbType.NVarChar, 30, "ContactName"));
			oUpdateParams.Add(new SqlParameter("@City", SqlDbType.NVarChar, 15, "City"));
			oUpdateParams.Add(new SqlParameter("@Region", SqlDbType.NVarChar, 15, "Region"));
			oUpdateParams.Add(new SqlParameter("@CustomerID", SqlDbType.NChar, 5, "CustomerID"));
			// The row is found by the ID it was loaded with, so an edited ID is written too.
			oUpdateParams.Add(new SqlParameter("@OriginalCustomerID", SqlDbType.NChar, 5, "CustomerID") { SourceVersion = DataRowVersion.Original });
			oUpdateParams = null;


			sSQL = "INSERT INTO Customers " +
				   " (CompanyName, ContactName, City, Region, CustomerID) VALUES " +
				   "(@CompanyName, @ContactName, @City, @Region, @CustomerID)";


			SqlCommand oInsert = new SqlCommand(sSQL, m_oCn);
			oInsert.CommandType = CommandType.Text;

			SqlParameterCollection oInsertParams = oInsert.Parameters;
			oInsertParams.Add(new SqlParameter("@CompanyName", SqlDbType.NVarChar, 40, "CompanyName"));
			oInsertParams.Add(new SqlParameter("@ContactName", SqlDbType.NVarChar, 30, "ContactName"));
			oInsertParams.Add(new SqlParameter("@City", SqlDbType.NVarChar, 15, "City"));
			oInsertParams.Add(new SqlParameter("@Region", SqlDbType.NVarChar, 15, "Region"));
			oInsertParams.Add(new SqlParameter("@CustomerID", SqlDbType.NChar, 5, "CustomerID"));
			oInsertParams = null;


			sSQL = "DELETE Customers " +
				   " WHERE CustomerID = @CustomerID ";


			SqlCommand oDelete = new SqlCommand(sSQL, m_oCn);
			oDelete.CommandType = CommandType.Text;

			SqlParameterCollection oDeleteParams = oDelete.Parameters;
			oDeleteParams.Add(new SqlParameter("@CustomerID", SqlDbType.NChar, 5, "CustomerID"));
			oDeleteParams = null;

			m_oDA = new SqlDataAdapter();
			m_oDA.SelectCommand = oSelect;
			m_oDA.UpdateCommand = oUpdate;
			m_oDA.DeleteCommand = oDelete;
			m_oDA.InsertCommand = oInsert;

			oSelect = null;
			// The commands keep their own reference to this connection, so Fill can still use it,
			// while SaveData creates another.
			m_oCn = null;
		}




		//##### Example of Function with Begin/Commit/Rollback 
		public string SaveData(DataSet oDS)
		{
			string sReturnMessage = "";
			SqlTransaction objTx = null;

			try {
				this.InitializeConnection();
				m_oCn.Open();
				objTx = m_oCn.BeginTransaction();

				// A command run on a connection with a pending local transaction must name that
				// transaction, or SqlClient throws.
				foreach (SqlCommand oCmd in new SqlCommand[] { m_oDA.UpdateCommand, m_oDA.InsertCommand, m_oDA.DeleteCommand }) {
					oCmd.Connection = m_oCn;
					oCmd.Transaction = objTx;
				}

				// Runs one command per Added, Modified or Deleted row, so two edits and one
				// deletion return 3. An update or delete that affects no row throws and lands in
				// the catch.
				long lRecords = m_oDA.Update(oDS, m_sClassName);


				objTx.Commit();

				sReturnMessage = lRecords + " Customer Records Were Updated";
			}
			catch (System.Exception e) {
				// Undoes every row already written, so the save is all or nothing.
				if (objTx != null)
					objTx.Rollback();
				sReturnMessage = "Records were not updated" + "\r\n" + e.Message;
			}
			finally {
				objTx = null;
				m_oCn.Close();
				m_oCn = null;
			}
			return sReturnMessage;
		}

		//#####  Example of Function that Gets a Dataset w/a Table  
		public DataSet GetData()
		{
			m_oDS = new DataSet();
			// Fill opens the constructor's connection if it is closed and closes it again
			// afterwards.
			m_oDA.Fill(m_oDS, m_sClassName);
			return m_oDS;
		}



		private void InitializeConnection()
		{
			m_oCn = new SqlConnection("Data Source=" + m_sServer + ";Initial Catalog=" + m_sDatabase + ";User ID=" + m_sUsername + ";Password=" + m_sPassword + ";");
		}
	}
}
