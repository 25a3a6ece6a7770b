using System;
using System.Data;
using System.Windows.Forms;
namespace Chercheur_de_pommes
{
	/// <summary>
	/// Subclasses can override the virtual Update, Insert and Delete methods at the end of the
	/// class; the base versions here do no database work.
	/// </summary>
	public class BdManager
	{
		/// <summary>
		/// Appended to the connection-string prefix read from the application settings in ouvrir;
		/// for OLE DB it is the database file name without its ".mdb" extension.
		/// </summary>
		protected string _nombdd;
		//Nom de la base de donnees
		protected string _typebdd; //Type de la base de donnees
		/// <summary>
		/// Filled by ouvrir and exposed read-only through the connectionString property; it stays
		/// null until ouvrir has run.
		/// </summary>
		protected string _connectionString;//chaine de connexion
		/// <summary>
		/// Holds either "Connexion Ouverte" after a successful open or the message of the last
		/// caught exception; it is never reset.
		/// </summary>
		protected string _status;//Affiche message erreur ou connexion réussie
		/// <summary>
		/// Set by initCommand and commandText, and used as the caption of every error message box;
		/// it is null before the first command is prepared.
		/// </summary>
		protected string _commandtext; //Affiche la commande qui a généré l'erreur.
		/// <summary>
		/// Only used by the OLE DB branch of ouvrir, which makes it the current directory before
		/// opening.
		/// </summary>
		protected string AppPath; //Rep de l'appli

		/// <summary>
		/// Methods here use only the group of fields that matches _typebdd, except initCommand and
		/// beginTransaction, which create a command of every kind.
		/// </summary>
		public System.Data.Odbc.OdbcConnection odbcConnection; //Connexion odbc
		/// <summary>
		/// Starts as null so that CloseReader does nothing if no query has run yet.
		/// </summary>
		public System.Data.Odbc.OdbcDataReader odbcReader=null; //Data Reader odbc
		public System.Data.Odbc.OdbcCommand odbcCommand; //Command odbc
		public System.Data.Odbc.OdbcTransaction odbcTransaction; //Transaction odbc
		public System.Data.SqlClient.SqlConnection sqlConnection; //Connexion sql
		public System.Data.SqlClient.SqlDataReader sqlReader=null; //Data Reader sql
		public System.Data.SqlClient.SqlCommand sqlCommand; //Command sql
		public System.Data.SqlClient.SqlTransaction sqlTransaction; //Transaction sql
		public System.Data.OleDb.OleDbConnection oledbConnection;  //Connexion oledb
		public System.Data.OleDb.OleDbDataReader oledbReader=null; //Data Reader oledb
		public System.Data.OleDb.OleDbCommand oledbCommand; //Command oledb
		public System.Data.OleDb.OleDbTransaction oledbTransaction; //Transaction oledb

		//Constructeur
		public BdManager(string nom, string type)
		{
			//Repertoire de l'application
			AppPath = Application.StartupPath; 
			// Guarantees a single trailing backslash, so a path such as "C:\App" becomes
			// "C:\App\".
			if (!AppPath.EndsWith(@"\")) 
				AppPath += @"\";
			
			// Only stores the values; no connection is made until ouvrir is called.
			_nombdd = nom;
			_typebdd = type;
						
		} //BdManager

		//Retourne le type de la base de donnees
		public string TypeBdd()
		{
			// Returns the same value as the typebdd property.
			return _typebdd;
		}//TypeBdd
		
		//Change la base de donnees
		public bool ChangeDataBase(string NomBase)
		{
			// Requires a connection already opened by ouvrir for this provider. It returns true on
			// success and rethrows on failure, so false only comes back for an unknown type
			// string.
			if (_typebdd.Equals("odbc")) {
				try {
					odbcConnection.ChangeDatabase(NomBase);
					return true;
				}
				catch(System.Data.Odbc.OdbcException ex) {
					_status = ex.Message;
					MessageBox.Show(_status);
					throw ex;
				}
			} 
			else if (_typebdd.Equals("sql")) {
				try {
					sqlConnection.ChangeDatabase(NomBase);
					return true;
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					oledbConnection.ChangeDatabase(NomBase);
					return true;
				}
				catch(System.Data.OleDb.OleDbException ex) {
					_status = ex.Message;
					MessageBox.Show(_status);
					throw ex;
				}
			}
			else return false;
		}//ChangeDataBase

		//Ouvre une connexion
		public bool ouvrir()
		{
			// Opens without naming a database, so for ODBC no ";Database=" clause is added.
			return ouvrir("");
		}//ouvrir()

		//Ouvre une connexion et sélectionne la base de données
		public bool ouvrir(string DataBase) 
		{
			// Each branch builds a new connection object and assigns it to the field for its
			// provider.
			if (_typebdd.Equals("odbc")) {
				try {
					// Example: a setting ending in "DSN=" with nombdd "base" and DataBase "stock"
					// gives "DSN=base;Database=stock".
					_connectionString = System.Configuration.ConfigurationManager.AppSettings["stringodbc"] + nombdd;
					if (DataBase!="")
						_connectionString+= ";Database="+DataBase;
					// Reads back the connectionString property, which returns the
					// _connectionString value just built.
					odbcConnection = new System.Data.Odbc.OdbcConnection(connectionString);
					odbcConnection.Open();
					_status = "Connexion Ouverte";
					
					return true;
				}
				catch(System.Data.Odbc.OdbcException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			} 
			else if (_typebdd.Equals("sql")) {
				try {
					// The DataBase argument is not used here; the database comes only from the
					// setting plus nombdd.
					_connectionString = System.Configuration.ConfigurationManager.AppSettings["stringsql"] + nombdd;
					sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString);
					sqlConnection.Open();
					_status = "Connexion Ouverte";
					return true;
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {

					// Makes the application folder the current directory, so a relative file path
					// in the OLE DB setting is looked up from there.
					System.IO.Directory.SetCurrentDirectory(AppPath);
					// Appends the ".mdb" extension and a Jet database password option to the name,
					// and like the SQL branch ignores the DataBase argument.
					_connectionString = System.Configuration.ConfigurationManager.AppSettings["stringoledb"] + nombdd + ".mdb;Jet OLEDB:Database Password=PASSWORD_PLACEHOLDER";
					oledbConnection = new System.Data.OleDb.OleDbConnection(connectionString);
					oledbConnection.Open();
					_status = "Connexion Ouverte";
					return true;
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return false;
		}//ouvrir(string)


			//Ajoute un parametre dans la commande
		public void AddParameter(string nom, string valeur) 
		{
			// Holds the position of the first '?' in the command text for the SQL and OLE DB
			// branches.
			int i;
			if (_typebdd.Equals("odbc")) {
				try {
					// ODBC binds parameters by position, so calls must follow the order of the '?'
					// marks in the text.
					odbcCommand.Parameters.Add(new System.Data.Odbc.OdbcParameter(nom,valeur));
				}
				catch(System.Data.Odbc.OdbcException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					// SqlClient needs named parameters, so each call turns the first remaining '?'
					// into a name. A '?' at index 0 is not matched, and when no '?' remains after
					// index 0 the value is not added at all.
					i = sqlCommand.CommandText.IndexOf('?');
					if (i>0) 
					{
						// The name comes from the number of parameters already added. Example: for
						// "UPDATE t SET a=? WHERE b=?", the first call gives "a=@p0", the second
						// "b=@p1".
						string nomParam = "@p" + sqlCommand.Parameters.Count;
						sqlCommand.CommandText = sqlCommand.CommandText.Remove(i,1);
						sqlCommand.CommandText = sqlCommand.CommandText.Insert(i, nomParam);
						sqlCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter(nomParam, valeur));
					}
					
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					i = oledbCommand.CommandText.IndexOf('?');
					// Only checks that a '?' exists after index 0; the text is left unchanged and
					// the parameter is appended, so call order must match the order of the marks.
					if (i>0) 
					{
						oledbCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter(nom, valeur));
					}
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
		}//AddParameter


		//Prépare la requête sql
		public void initCommand(string cmdtxt) 
		{
			// Fresh command objects for all three providers replace the previous ones, which drops
			// any parameters and any transaction set on them.
			_commandtext = cmdtxt;
			odbcCommand = new System.Data.Odbc.OdbcCommand();
			sqlCommand = new System.Data.SqlClient.SqlCommand();
			oledbCommand = new System.Data.OleDb.OleDbCommand();

			if (_typebdd.Equals("odbc")) {
				try {
					// Reopens a closed or broken connection through ouvrir(), which adds no
					// database name. The connection field must already exist; otherwise the null
					// access raises an exception that this catch does not handle.
					if ((odbcConnection.State.Equals(System.Data.ConnectionState.Closed)) || 
						(odbcConnection.State.Equals(System.Data.ConnectionState.Broken)))
					ouvrir();
					// The new command carries no transaction; inside a transaction,
					// beginTransaction then commandText prepare the command instead.
					odbcCommand.CommandText = _commandtext;
					odbcCommand.Connection = odbcConnection;
				}
				catch(System.Data.Odbc.OdbcException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					if ((sqlConnection.State.Equals(System.Data.ConnectionState.Closed)) || 
						(sqlConnection.State.Equals(System.Data.ConnectionState.Broken)))
						ouvrir();
					sqlCommand.CommandText = _commandtext;
					sqlCommand.Connection = sqlConnection;
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					if ((oledbConnection.State.Equals(System.Data.ConnectionState.Closed)) || 
						(oledbConnection.State.Equals(System.Data.ConnectionState.Broken)))
					ouvrir();
					oledbCommand.CommandText = _commandtext;
					oledbCommand.Connection = oledbConnection;
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
		}//initCommand

		
		//Debut de la Transaction
		public void beginTransaction() 
		{
			// Replaces the commands with ones bound to the new transaction but with no text;
			// commandText must be called next to set the query.
			odbcCommand = new System.Data.Odbc.OdbcCommand();
			sqlCommand = new System.Data.SqlClient.SqlCommand();
			oledbCommand = new System.Data.OleDb.OleDbCommand();

			if (_typebdd.Equals("odbc")) {
				try {
					// ODBC uses an unspecified isolation level, while the SQL and OLE DB branches
					// below ask for ReadUncommitted.
					odbcTransaction = odbcConnection.BeginTransaction(System.Data.IsolationLevel.Unspecified);
					odbcCommand.Transaction = odbcTransaction;
					odbcCommand.Connection = odbcConnection;
				}
				catch(System.Data.Odbc.OdbcException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					// The connection must be open; the transaction is kept in the field so that
					// commandText, transacCommit and transacRollback can find it.
					sqlTransaction = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
					sqlCommand.Transaction = sqlTransaction;
					sqlCommand.Connection = sqlConnection;
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					oledbTransaction = oledbConnection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
					oledbCommand.Transaction = oledbTransaction;
					oledbCommand.Connection = oledbConnection;
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
		}//beginTransaction

		//Debut de la Transaction paramètrée
		public void beginTransaction(System.Data.IsolationLevel isolationLevel) 
		{
			// Same steps as the parameterless overload, but the caller's isolation level is passed
			// to all three providers.
			odbcCommand = new System.Data.Odbc.OdbcCommand();
			sqlCommand = new System.Data.SqlClient.SqlCommand();
			oledbCommand = new System.Data.OleDb.OleDbCommand();

			if (_typebdd.Equals("odbc")) {
				try {
					odbcTransaction = odbcConnection.BeginTransaction(isolationLevel);
					odbcCommand.Transaction = odbcTransaction;
					odbcCommand.Connection = odbcConnection;
				}
				catch(System.Data.Odbc.OdbcException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					sqlTransaction = sqlConnection.BeginTransaction(isolationLevel);
					sqlCommand.Transaction = sqlTransaction;
					sqlCommand.Connection = sqlConnection;
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					oledbTransaction = oledbConnection.BeginTransaction(isolationLevel);
					oledbCommand.Transaction = oledbTransaction;
					oledbCommand.Connection = oledbConnection;
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
		}//beginTransactionParam

		//Remplace la requête par autre
		public void commandText(string cmdtxt) 
		{
			// Keeps the command object and its connection from initCommand or beginTransaction, so
			// one of those must have run first.
			_commandtext = cmdtxt;
			if (_typebdd.Equals("odbc")) {
				try {
					odbcCommand.CommandText = cmdtxt;
					// Clearing the parameters lets AddParameter start again from zero, so SQL
					// names restart at @p0.
					odbcCommand.Parameters.Clear();
					// Attaches the stored transaction, or null when none was begun, so the new
					// text runs in the same transaction as earlier commands.
					odbcCommand.Transaction = odbcTransaction;
				}
				catch(System.Data.Odbc.OdbcException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					sqlCommand.CommandText = cmdtxt;
					sqlCommand.Parameters.Clear();
					sqlCommand.Transaction = sqlTransaction;
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					oledbCommand.CommandText = cmdtxt;
					oledbCommand.Parameters.Clear();
					oledbCommand.Transaction = oledbTransaction;
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
		}//commandText

		//Fin Valide la transaction
		public void transacCommit() 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					// Needs a transaction started by beginTransaction for this provider; the field
					// keeps the finished transaction object until the next beginTransaction
					// replaces it.
					odbcTransaction.Commit();					
				}
				catch(System.Data.Odbc.OdbcException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					sqlTransaction.Commit();					
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					oledbTransaction.Commit();					
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
		}//transacCommit

		//Fin Annule la transaction
		public void transacRollback() 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					// Undoes every command run through this transaction since beginTransaction.
					odbcTransaction.Rollback();					
				}
				catch(System.Data.Odbc.OdbcException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					sqlTransaction.Rollback();					
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					oledbTransaction.Rollback();					
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
		}//transacRollback

		
		//Lance la requete sql
		public void ExecuteReader() 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					// The reader is kept in a field for Read, the Get methods and CloseReader;
					// getCompteur shows the full order commandText, ExecuteReader, Read, GetInt32,
					// CloseReader.
					odbcReader = odbcCommand.ExecuteReader();
				}
				catch(System.Data.Odbc.OdbcException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					sqlReader = sqlCommand.ExecuteReader();
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					oledbReader = oledbCommand.ExecuteReader();
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
		}//ExecuteReader

		//Execute le traitement dans la BDD avec message d'erreur
		public int ExecuteNonQuery() 
		{
			// Always shows the message box on failure.
			return ExecuteNonQuery(true);
		}//ExecuteNonQuery

		//Execute le traitement dans la BDD avec message d'erreur optionnel
		//renvoie le nombre de lignes affectées
		public int ExecuteNonQuery(bool Msg) 
		{
			// With Msg false, the box is not shown, but _status is still set and the exception
			// still propagates.
			if (_typebdd.Equals("odbc")) {
				try {
					// Returns the number of rows the provider reports as affected.
					return odbcCommand.ExecuteNonQuery();
				}
				catch(System.Data.Odbc.OdbcException ex) {
					_status = ex.Message;
					if (Msg) MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					return sqlCommand.ExecuteNonQuery();
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					if (Msg) MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					return oledbCommand.ExecuteNonQuery();
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					if (Msg) MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return 0;
		}//ExecuteNonQuery

		//Execute la requete scalaire dans la BDD avec message d'erreur
		public int ExecuteScalar() 
		{
			// Always shows the message box on failure.
			return ExecuteScalar(true);
		}//ExecuteScalar

		//Execute la requete scalaire dans la BDD avec ou sans message d'erreur
		//renvoie la valeur retournée
		public int ExecuteScalar(bool Msg) 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					// Convert.ToInt32 accepts other numeric types, such as a long 5 or a decimal
					// 5, and turns a null result into 0.
					return System.Convert.ToInt32(odbcCommand.ExecuteScalar());
				}
				catch(System.Data.Odbc.OdbcException ex) {
					 _status = ex.Message;
					if (Msg) MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					// A direct unboxing cast: only a boxed int works, and a long, a decimal or a
					// DBNull raises InvalidCastException, which this catch does not handle, so no
					// box is shown and _status is unchanged.
					return (int)sqlCommand.ExecuteScalar();
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					if (Msg) MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					return (int)oledbCommand.ExecuteScalar();
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					if (Msg) MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return 0;
		}//ExecuteScalar

		//Renvoie un enregistrement dans la BDD
		public bool Read() 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					// Moves to the next row and returns false once the rows are exhausted;
					// requires a reader from ExecuteReader.
					return odbcReader.Read();
				}
				catch(System.Data.Odbc.OdbcException ex) {
					_status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					return sqlReader.Read();
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					return oledbReader.Read();
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return false;
		}//Read
		
		/// <summary>
		/// Has no catch, so provider errors reach the caller without a message box or a change to
		/// _status.
		/// </summary>
		public DataSet LoadDataSet()
		{
				DataSet DS;
				// The DataSet is named "DS"; an unknown type string returns it empty.
				DS = new System.Data.DataSet("DS");

				if (_typebdd.Equals("odbc")) 
				{
					System.Data.Odbc.OdbcDataAdapter ODA;
					ODA = new System.Data.Odbc.OdbcDataAdapter();
					// Maps the adapter's default first table name, so the first result set arrives
					// as table "T"; any further result sets keep default names such as "Table1".
					ODA.TableMappings.Add("Table","T");
					// Uses the current command, so its text and parameters must already be set by
					// initCommand or commandText.
					ODA.SelectCommand = odbcCommand;
					ODA.Fill(DS);
					ODA.Dispose();
				}
				else if (_typebdd.Equals("sql"))
				{
					System.Data.SqlClient.SqlDataAdapter SDA;
					SDA = new System.Data.SqlClient.SqlDataAdapter();
					SDA.TableMappings.Add("Table","T");
					SDA.SelectCommand = sqlCommand;
					SDA.Fill(DS);
					SDA.Dispose();
				}
				else if (_typebdd.Equals("oledb"))
				{
					System.Data.OleDb.OleDbDataAdapter TDA = new System.Data.OleDb.OleDbDataAdapter();
					TDA.TableMappings.Add("Table","T");
					TDA.SelectCommand = oledbCommand;
					TDA.Fill(DS);
					TDA.Dispose();
				}
				return DS;

		}//LoadDataSet

		//Renvoi d'un enregistrement celon type de donnée
		public string GetString (int no) 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					// Goes through GetValue and ToString, so a NULL column comes back as an empty
					// string instead of raising an error, and numbers and dates are formatted with
					// the current culture.
					return odbcReader.GetValue(no).ToString();
				}
				catch(System.Data.Odbc.OdbcException ex) {
					_status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					return sqlReader.GetValue(no).ToString();
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					return oledbReader.GetValue(no).ToString();
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return "";
		}//GetString

		//Renvoi d'un enregistrement celon type de donnée
		public int GetInt32 (int no) 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					// Typed getters need the column to hold that exact type; a NULL or other type
					// raises an exception this catch does not handle, so IsDBNull should be
					// checked first for nullable columns.
					return odbcReader.GetInt32(no);
				}
				catch(System.Data.Odbc.OdbcException ex) {
					_status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					return sqlReader.GetInt32(no);
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					return oledbReader.GetInt32(no);
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return 0;
		}//GetInt32

		//Renvoi d'un enregistrement celon type de donnée
		public long GetInt64 (int no) 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					// Same rules as GetInt32 for a 64-bit column.
					return odbcReader.GetInt64(no);
				}
				catch(System.Data.Odbc.OdbcException ex) {
					_status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					return sqlReader.GetInt64(no);
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					return oledbReader.GetInt64(no);
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return 0;
		}//GetInt64

		//Renvoi d'un enregistrement celon type de donnée
		public float GetFloat (int no) 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					// Same rules as GetInt32 for a single-precision column.
					return odbcReader.GetFloat (no);
				}
				catch(System.Data.Odbc.OdbcException ex) {
					_status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					return sqlReader.GetFloat (no);
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					return oledbReader.GetFloat(no);
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return 0;
		}//GetFloat (int no)
		//Renvoi d'un enregistrement celon type de donnée
		public bool GetBoolean (int no) 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					// Same rules as GetInt32 for a boolean column.
					return odbcReader.GetBoolean (no);
				}
				catch(System.Data.Odbc.OdbcException ex) {
					_status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					return sqlReader.GetBoolean (no);
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					return oledbReader.GetBoolean (no);
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return false;
		}//GetBoolean

		//Renvoi d'un enregistrement celon type de donnée
		public object GetValue (int no) 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					// Returns the raw value, including DBNull for a NULL column.
					return odbcReader.GetValue (no);
				}
				catch(System.Data.Odbc.OdbcException ex) {
					_status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					return sqlReader.GetValue (no);
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					return oledbReader.GetValue (no);
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return null;
		}//GetValue

		/// <summary>
		/// For an unknown type string it reports true, so callers treat the column as empty.
		/// </summary>
		public bool IsDBNull (int no) 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					return odbcReader.IsDBNull (no);
				}
				catch(System.Data.Odbc.OdbcException ex) {
					_status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					return sqlReader.IsDBNull (no);
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					return oledbReader.IsDBNull (no);
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return true;
		}//IsDBNull

		/// <summary>
		/// An unknown type string returns DateTime.MinValue.
		/// </summary>
		public DateTime GetDateTime (int no) 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					return odbcReader.GetDateTime (no);
				}
				catch(System.Data.Odbc.OdbcException ex) {
					_status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					return sqlReader.GetDateTime (no);
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb"))  {
				try {
					return oledbReader.GetDateTime (no);
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return DateTime.MinValue;
		}//GetDateTime

		//Mise en forme des dates pour les Requetes
		public string FormatDate(DateTime D)
		{
			// DateTime.MinValue is replaced by 30 December 1899, so an unset date becomes for
			// example '1899-12-30' for ODBC instead of year 1.
			if (D==DateTime.MinValue)
				D = new System.DateTime(1899,12,30);

			if (_typebdd.Equals("odbc")) {
				try {
					// ODBC receives a quoted ISO-style literal such as '2010-03-05'. SQL Server
					// receives '20100305', which it reads the same in every language. Access
					// receives #03-05-2010#, with the month first. In these custom formats, '-' is
					// a literal character.
					return "'"+D.ToString("yyyy-MM-dd")+"'";
				}
				catch(Exception ex) {
					_status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					// Example: 5 March 2010 gives '20100305'.
					return "'"+D.ToString("yyyyMMdd")+"'";
				}
				catch(Exception ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb"))  {
				try {
					// Example: 5 March 2010 gives #03-05-2010#.
					return "#"+D.ToString("MM-dd-yyyy")+"#";
				}
				catch(Exception ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return "";

		}//FormatDate

		//Mise en forme des dates+heures pour les requêttes
		public string FormatDateTime(DateTime D)
		{
			// Same replacement for an unset value as FormatDate; seconds are dropped in every
			// branch.
			if (D==DateTime.MinValue)
				D = new System.DateTime(1899,12,30);
			
			if (_typebdd.Equals("odbc")) {
				try {
					// Example: 5 March 2010 at 14:07:33 gives '2010-03-05 14:07'. In custom
					// formats ':' is the current culture's time separator, so the output depends
					// on the culture.
					return "'"+D.ToString("yyyy-MM-dd HH:mm")+"'";
				}
				catch(Exception ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					// Example: 5 March 2010 at 14:07 gives '20100305 14:07'.
					return "'"+D.ToString("yyyyMMdd HH:mm")+"'";
				}
				catch(Exception ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					// Example: 5 March 2010 at 14:07 gives #03-05-2010 14:07#.
					return "#"+D.ToString("MM-dd-yyyy HH:mm")+"#";
				}
				catch(Exception ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return "";
		}//FormatDateTime

		//Mise en forme des dates+heures pour les Requetes
		public string FormatTime(DateTime D)
		{
			// Produces the same strings as FormatDateTime, date included, but an unset value
			// becomes 1 January 2000, giving for example '2000-01-01 00:00' for ODBC.
			if (D==DateTime.MinValue)
				D = new System.DateTime(2000,1,1);

			if (_typebdd.Equals("odbc")) {
				try {
					return "'"+D.ToString("yyyy-MM-dd HH:mm")+"'";
				}
				catch(Exception ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					return "'"+D.ToString("yyyyMMdd HH:mm")+"'";
				}
				catch(Exception ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					return "#"+D.ToString("MM-dd-yyyy HH:mm")+"#";
				}
				catch(Exception ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else return "";
		}//FormatTime

		//Mise en forme des Int pour les Requetes MAX
		public string FormatMax(string nomColonne)
		{
			if (_typebdd.Equals("odbc")) {
				// Casts the column to text and then to integer, so MAX compares numbers; the
				// column name is inserted without brackets.
				return "MAX("+nomColonne+"::text::integer)";
			}
			else if (_typebdd.Equals("sql")) {
				// Multiplying by 1 makes MAX compare numbers instead of text: for "9" and "10" a
				// text MAX gives "9", while here it gives 10.
				return "MAX(1*["+nomColonne+"])";
			}
			else if (_typebdd.Equals("oledb")) {
				return "MAX(1*["+nomColonne+"])";
			}
			else return "";

		}//FormatMax

		//Mise en forme pour les Index
		public string FormatVal(string nomColonne)
		{
			// Produces an integer-valued expression for sorting or comparing a text column. Val()
			// is the Access function; SQL Server casts.
			if (_typebdd.Equals("odbc")) {
				// Example: "num" becomes "(num::text::integer)"; the SQL branch gives "CAST([num]
				// AS int)" and the OLE DB branch "Val([num])".
				return "("+nomColonne+"::text::integer)";
			}
			else if (_typebdd.Equals("sql")) {
				return "CAST(["+nomColonne+"] AS int)";
			}
			else if (_typebdd.Equals("oledb")) {
				return "Val(["+nomColonne+"])";
			}
			else return "";
		}//FormatVal


		//Ferme la Base de donnée
		public void fermer() 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					// Only closes the connection of the current type; initCommand reopens it
					// automatically if a command is prepared afterwards.
					odbcConnection.Close();
				}
				catch(System.Data.Odbc.OdbcException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					sqlConnection.Close();
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					oledbConnection.Close();
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
		}//fermer

				//Ferme le Reader
		public void CloseReader() 
		{
			if (_typebdd.Equals("odbc")) {
				try {
					// The null-conditional call does nothing when no reader has been created for
					// this provider.
					odbcReader?.Close();
				}
				catch(System.Data.Odbc.OdbcException ex) {
					_status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					sqlReader?.Close();
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					oledbReader?.Close();
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
		}//CloseReader

		//Gère un compteur
		public int getCompteur(string compteur, string sequence) 
		{
			// Stays 0 when the query returns no row or a provider error is caught.
			int valeurCompteur=0;
			if (_typebdd.Equals("odbc")) {
				try {
					// ODBC takes the next value of the named sequence, so the compteur argument is
					// not used; the call itself advances the sequence.
					commandText("SELECT nextval('"+sequence+"')");
					ExecuteReader();
					if (Read()) valeurCompteur = GetInt32(0);
				}
				catch(System.Data.Odbc.OdbcException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					valeurCompteur=0;
				}
			}
			else if (_typebdd.Equals("sql")) {
				try {
					// Reads the counter column of the compteurs table; the sequence argument is
					// not used, and only the first row is read.
					commandText("SELECT "+compteur+" FROM compteurs");
					ExecuteReader();
					if (Read()) valeurCompteur = GetInt32(0);
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					valeurCompteur=0;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					commandText("SELECT "+compteur+" FROM compteurs");
					ExecuteReader();
					if (Read()) valeurCompteur = GetInt32(0);
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					valeurCompteur=0;
				}
			}
			// Runs even after a caught error. If ExecuteReader failed, this closes whichever
			// reader the field still holds, if any.
			CloseReader();

			// The value returned is the current counter; for SQL and OLE DB it is not advanced
			// until IncrCompteur is called.
			return valeurCompteur;

		
		}//getCompteur
		
		/// <summary>
		/// Writes the value after the one given. ODBC has no branch, since nextval already advanced
		/// its sequence in getCompteur.
		/// </summary>
		public void IncrCompteur(string compteur, int valeurCompteur) 
		{
			if (_typebdd.Equals("sql")) {
				try {
					// Example: after getCompteur returns 41, this writes '42' as a quoted literal.
					// With no WHERE clause, every row of compteurs receives it, and commandText
					// clears any parameters first.
					commandText("UPDATE compteurs SET "+compteur+"='"+(valeurCompteur+1)+"'");
					// The parameterless overload always shows a message box on failure before the
					// exception is rethrown.
					ExecuteNonQuery();
				}
				catch(System.Data.SqlClient.SqlException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}
			else if (_typebdd.Equals("oledb")) {
				try {
					commandText("UPDATE compteurs SET "+compteur+"='"+(valeurCompteur+1)+"'");
					ExecuteNonQuery();
				}
				catch(System.Data.OleDb.OleDbException ex) {
					 _status = ex.Message;
					MessageBox.Show(_status,_commandtext);
					throw ex;
				}
			}

		}//IncrCompteur

		public string nombdd 
		{
			// Read by ouvrir when building the connection string.
			get {return _nombdd;}
		}//nombdd
		
		public string typebdd 
		{
			// Same value as TypeBdd().
			get {return _typebdd;}
		}//typebdd
		
		public string status 
		{
			// Either the last open message or the last caught error message.
			get {return _status;}
		}//status
		
		public string connectionString 
		{
			// Null until ouvrir has built a connection string.
			get {return _connectionString;}
		}//connectionString

		//Virtuelle pour la surcharge
		public virtual int  Update(String Req, string Where) 
		{
			// Returns 0 without touching the database; a subclass overrides it to run an update.
			return 0;
		}
		//Virtuelle pour la surcharge
		public virtual int  UpdateWithID (String Req, string ID) 
		{
			// Returns 0 without touching the database; a subclass overrides it.
			return 0;
		}
	//Virtuelle pour la surcharge
		public virtual string  Insert (string Fields, string Values) 
		{
			// Returns an empty string; a subclass overrides it to return its own result.
			return "";
		}
	//Virtuelle pour la surcharge
		public virtual int  Delete (string Where) 
		{
			// Returns 0 without touching the database; a subclass overrides it.
			return 0;
		}
	//Virtuelle pour la surcharge
		public virtual int  DeleteWithID (string ID) 
		{
			// Returns 0 without touching the database; a subclass overrides it.
			return 0;
		}


	} //BdManager
} //namespace Chercheur_de_pommes
