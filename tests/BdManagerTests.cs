/*
 * Runs each BdManager behaviour against both the "odbc" and "sql" types, using only calls a
 * program would make. Essai rebuilds the same three rows in base1 so that every test starts from
 * known data. A WinForms timer closes any open form and counts it in boites, so tests can check
 * whether an error showed a message box. Formater also covers "oledb", but only as formatting
 * strings with no connection. TypeInconnu checks that an unknown type gives neutral default values
 * everywhere.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Xunit;
namespace Chercheur_de_pommes
{
	//Tests de BdManager, appelé comme le fait un programme
	public class BdManagerTests : IDisposable
	{
		//Ouvre base1 et recrée la table essai avec trois lignes
		static BdManager Essai(string type)
		{
			BdManager bd = new BdManager("base1", type);
			bd.ouvrir();
			Executer(bd, "DROP TABLE IF EXISTS essai");
			// Column types differ by type: odbc gets BOOLEAN and TIMESTAMP, sql gets BIT and
			// DATETIME.
			Executer(bd, "CREATE TABLE essai (id INT, nom VARCHAR(50), grand BIGINT, prix REAL, actif "
				+ (type == "odbc" ? "BOOLEAN, quand TIMESTAMP" : "BIT, quand DATETIME") + ", vide VARCHAR(10))");
			// Row 1 stores 5000000000 in grand, which is above the int range, so
			// LireAvecParametres can check GetInt64. Column vide is NULL in all three rows.
			Executer(bd, "INSERT INTO essai VALUES (1, 'pomme', 5000000000, 1.5, '1', '2010-03-05 14:30:00', NULL),"
				+ " (2, 'poire', 6, 2.25, '0', '2011-04-06 08:15:00', NULL), (3, 'prune', 7, 3, '0', '2012-05-07 00:00:00', NULL)");
			return bd;
		}//Essai

		/// <summary>
		/// Returns the count reported by ExecuteNonQuery, which tests use as the number of rows
		/// affected.
		/// </summary>
		static int Executer(BdManager bd, string sql)
		{
			bd.initCommand(sql);
			return bd.ExecuteNonQuery();
		}//Executer

		static int Compter(BdManager bd)
		{
			bd.initCommand("SELECT COUNT(*) FROM essai");
			return bd.ExecuteScalar();
		}//Compter

		static IDbConnection Connexion(BdManager bd)
		{
			// Picks the connection object that matches TypeBdd, so State can be checked for either
			// type.
			return bd.TypeBdd() == "odbc" ? (IDbConnection)bd.odbcConnection : bd.sqlConnection;
		}//Connexion

		static Type Erreur(string type)
		{
			// The exception type each type is expected to throw when a command fails.
			return type == "odbc" ? typeof(OdbcException) : typeof(SqlException);
		}//Erreur

		//Ferme chaque MessageBox et les compte ; ses ticks passent dans la boucle de la boîte
		Timer garde = new Timer();
		/// <summary>
		/// xUnit builds a new instance for each test, so this count starts at 0 in every test.
		/// </summary>
		int boites;

		public BdManagerTests()
		{
			garde.Interval = 100;
			garde.Tick += delegate {
				if (Application.OpenForms.Count > 0) {
					boites++;
					Application.OpenForms[0].Close();
				}
			};
			garde.Start();
		}//BdManagerTests

		/// <summary>
		/// xUnit calls this after each test, which stops the timer before the next instance starts
		/// its own.
		/// </summary>
		public void Dispose()
		{
			garde.Dispose();
		}//Dispose

		[Theory, InlineData("odbc"), InlineData("sql")]
		public void OuvrirFermer(string type)
		{
			BdManager bd = new BdManager("base1", type);
			Assert.True(bd.ouvrir());
			Assert.Equal("Connexion Ouverte", bd.status);
			// The expected connection string is the app setting "string" + type with the base name
			// appended.
			Assert.Equal(ConfigurationManager.AppSettings["string" + type] + "base1", bd.connectionString);
			bd.fermer();
			Assert.Equal(ConnectionState.Closed, Connexion(bd).State);
			// The connection is closed here, and the next assertion expects initCommand to reopen
			// it.
			bd.initCommand("SELECT 1");
			Assert.Equal(ConnectionState.Open, Connexion(bd).State);
			Assert.Equal(1, bd.ExecuteScalar());
			bd.fermer();
		}//OuvrirFermer

		[Theory, InlineData("odbc"), InlineData("sql")]
		public void AutreBase(string type)
		{
			BdManager b2 = new BdManager("base2", type);
			b2.ouvrir();
			Executer(b2, "DROP TABLE IF EXISTS essai_base2");
			Executer(b2, "CREATE TABLE essai_base2 (nom VARCHAR(10))");
			Executer(b2, "INSERT INTO essai_base2 VALUES ('base2')");
			b2.fermer();
			BdManager bd = new BdManager("base1", type);
			// odbc switches bases by passing the base to ouvrir, while sql opens base1 and then
			// calls ChangeDataBase.
			if (type == "odbc")
				Assert.True(bd.ouvrir("base2"));
			else {
				bd.ouvrir();
				Assert.True(bd.ChangeDataBase("base2"));
			}
			bd.initCommand("SELECT nom FROM essai_base2");
			bd.ExecuteReader();
			Assert.True(bd.Read());
			Assert.Equal("base2", bd.GetString(0));
			bd.CloseReader();
			bd.fermer();
			//Rouverte, la connexion revient à sa base
			bd.ouvrir();
			bd.initCommand("SELECT nom FROM essai_base2");
			// essai_base2 exists only in base2, so the query is expected to fail once the
			// connection is back on base1.
			Assert.IsType(Erreur(type), Record.Exception(() => bd.ExecuteNonQuery(false)));
			bd.fermer();
		}//AutreBase

		[Theory, InlineData("odbc"), InlineData("sql")]
		public void LireAvecParametres(string type)
		{
			BdManager bd = Essai(type);
			// The ? marks are filled in the order AddParameter is called. With id >= 1 and nom <>
			// 'poire', only rows 1 (pomme) and 3 (prune) match, so the third Read returns false.
			bd.initCommand("SELECT id, nom, grand, prix, actif, quand, vide FROM essai WHERE id >= ? AND nom <> ? ORDER BY id");
			bd.AddParameter("id", "1");
			bd.AddParameter("nom", "poire");
			bd.ExecuteReader();
			Assert.True(bd.Read());
			Assert.Equal(1, bd.GetInt32(0));
			Assert.Equal("pomme", bd.GetString(1));
			Assert.Equal(5000000000L, bd.GetInt64(2));
			// prix is REAL, so 1.5 is read back as a float.
			Assert.Equal(1.5f, bd.GetFloat(3));
			Assert.True(bd.GetBoolean(4));
			Assert.Equal(new DateTime(2010, 3, 5, 14, 30, 0), bd.GetDateTime(5));
			Assert.Equal("pomme", bd.GetValue(1));
			Assert.True(bd.IsDBNull(6));
			Assert.False(bd.IsDBNull(0));
			Assert.True(bd.Read());
			Assert.Equal("prune", bd.GetString(1));
			Assert.False(bd.GetBoolean(4));
			Assert.False(bd.Read());
			bd.CloseReader();
			bd.fermer();
		}//LireAvecParametres

		[Theory, InlineData("odbc"), InlineData("sql")]
		public void Modifier(string type)
		{
			BdManager bd = Essai(type);
			// id > 1 matches rows 2 and 3, so 2 rows are expected. The count on vide = 'x' below
			// must then also be 2.
			bd.initCommand("UPDATE essai SET vide = ? WHERE id > ?");
			bd.AddParameter("vide", "x");
			bd.AddParameter("id", "1");
			Assert.Equal(2, bd.ExecuteNonQuery());
			bd.initCommand("SELECT COUNT(*) FROM essai WHERE vide = ?");
			bd.AddParameter("vide", "x");
			Assert.Equal(2, bd.ExecuteScalar());
			bd.fermer();
		}//Modifier

		[Theory, InlineData("odbc"), InlineData("sql")]
		public void Transactions(string type)
		{
			BdManager bd = Essai(type);
			bd.beginTransaction();
			// Inside a transaction the tests set the SQL with commandText, not initCommand.
			bd.commandText("INSERT INTO essai (id, nom) VALUES (?, ?)");
			bd.AddParameter("id", "4");
			bd.AddParameter("nom", "nefle");
			Assert.Equal(1, bd.ExecuteNonQuery());
			bd.transacRollback();
			// The rollback discards row 4, leaving the 3 rows from Essai. The commit below keeps
			// it, giving 4.
			Assert.Equal(3, Compter(bd));
			bd.beginTransaction(IsolationLevel.ReadCommitted);
			bd.commandText("INSERT INTO essai (id, nom) VALUES (?, ?)");
			bd.AddParameter("id", "4");
			bd.AddParameter("nom", "nefle");
			bd.ExecuteNonQuery();
			bd.transacCommit();
			Assert.Equal(4, Compter(bd));
			bd.fermer();
		}//Transactions

		[Theory, InlineData("odbc"), InlineData("sql")]
		public void ChargerDataSet(string type)
		{
			BdManager bd = Essai(type);
			bd.initCommand("SELECT nom FROM essai ORDER BY id");
			DataSet ds = bd.LoadDataSet();
			// The DataSet is expected to be named "DS", with its table named "T".
			Assert.Equal("DS", ds.DataSetName);
			Assert.Equal(new[] { "pomme", "poire", "prune" }, ds.Tables["T"].Rows.Cast<DataRow>().Select(r => (string)r[0]));
			bd.fermer();
		}//ChargerDataSet

		[Theory, InlineData("odbc"), InlineData("sql")]
		public void Compteurs(string type)
		{
			BdManager bd = Essai(type);
			if (type == "odbc") {
				Executer(bd, "DROP SEQUENCE IF EXISTS seq_essai");
				Executer(bd, "CREATE SEQUENCE seq_essai");
				// With an empty first argument, getCompteur reads the named sequence, so each call
				// advances it: 1, then 2.
				Assert.Equal(1, bd.getCompteur("", "seq_essai"));
				Assert.Equal(2, bd.getCompteur("", "seq_essai"));
			}
			else {
				Executer(bd, "DROP TABLE IF EXISTS compteurs");
				Executer(bd, "CREATE TABLE compteurs (numero INT)");
				Executer(bd, "INSERT INTO compteurs VALUES (41)");
				// With an empty second argument, getCompteur reads the column from table
				// compteurs. IncrCompteur from 41 is then expected to give 42.
				Assert.Equal(41, bd.getCompteur("numero", ""));
				bd.IncrCompteur("numero", 41);
				Assert.Equal(42, bd.getCompteur("numero", ""));
			}
			bd.fermer();
		}//Compteurs

		[Theory]
		[InlineData("odbc", "'2010-03-05'", "'2010-03-05 14:30'", "'1899-12-30'", "'1899-12-30 00:00'", "'2000-01-01 00:00'", "MAX(n::text::integer)", "(n::text::integer)")]
		[InlineData("sql", "'20100305'", "'20100305 14:30'", "'18991230'", "'18991230 00:00'", "'20000101 00:00'", "MAX(1*[n])", "CAST([n] AS int)")]
		[InlineData("oledb", "#03-05-2010#", "#03-05-2010 14:30#", "#12-30-1899#", "#12-30-1899 00:00#", "#01-01-2000 00:00#", "MAX(1*[n])", "Val([n])")]
		public void Formater(string type, string date, string dateHeure, string sansDate, string sansDateHeure, string sansHeure, string max, string val)
		{
			BdManager bd = new BdManager("base1", type);
			// The 45 seconds are dropped in every expected output, and FormatTime gives the same
			// text as FormatDateTime.
			DateTime d = new DateTime(2010, 3, 5, 14, 30, 45);
			Assert.Equal(date, bd.FormatDate(d));
			Assert.Equal(dateHeure, bd.FormatDateTime(d));
			Assert.Equal(dateHeure, bd.FormatTime(d));
			// DateTime.MinValue maps to 1899-12-30 for date formats, but FormatTime maps it to
			// 2000-01-01 00:00.
			Assert.Equal(sansDate, bd.FormatDate(DateTime.MinValue));
			Assert.Equal(sansDateHeure, bd.FormatDateTime(DateTime.MinValue));
			Assert.Equal(sansHeure, bd.FormatTime(DateTime.MinValue));
			Assert.Equal(max, bd.FormatMax("n"));
			Assert.Equal(val, bd.FormatVal("n"));
		}//Formater

		[Theory, InlineData("odbc"), InlineData("sql")]
		public void RequeteFormatee(string type)
		{
			BdManager bd = Essai(type);
			Executer(bd, "DROP TABLE IF EXISTS essai_max");
			Executer(bd, "CREATE TABLE essai_max (n VARCHAR(5))");
			Executer(bd, "INSERT INTO essai_max VALUES ('9'), ('10')");
			// n is text, so a plain MAX would give '9'. FormatMax compares the values as numbers,
			// so 10 is expected.
			bd.initCommand("SELECT " + bd.FormatMax("n") + " FROM essai_max");
			Assert.Equal(10, bd.ExecuteScalar());
			// The range from 2011-04-06 08:15 up to, but not including, 2012-05-07 keeps only row
			// 2. Row 3 is exactly 2012-05-07 00:00 and falls outside. With id = 2 the count is 1.
			bd.initCommand("SELECT COUNT(*) FROM essai WHERE quand >= " + bd.FormatDateTime(new DateTime(2011, 4, 6, 8, 15, 0))
				+ " AND quand < " + bd.FormatDate(new DateTime(2012, 5, 7)) + " AND " + bd.FormatVal("id") + " = 2");
			Assert.Equal(1, bd.ExecuteScalar());
			bd.fermer();
		}//RequeteFormatee

		[Theory, InlineData("odbc"), InlineData("sql")]
		public void BaseAbsente(string type)
		{
			BdManager bd = new BdManager("absente", type);
			Exception ex = Record.Exception(() => bd.ouvrir());
			// Opening a missing base is expected to show exactly one message box and still throw.
			Assert.Equal(1, boites);
			Assert.IsType(Erreur(type), ex);
			Assert.Equal(ex.Message, bd.status);
		}//BaseAbsente

		[Theory, InlineData("odbc"), InlineData("sql")]
		public void ErreurSansMessage(string type)
		{
			BdManager bd = Essai(type);
			bd.initCommand("INSERT INTO essai_absente VALUES (1)");
			// With false, the test expects the exception to reach the caller with no message box,
			// and status to hold its message.
			Exception ex = Record.Exception(() => bd.ExecuteNonQuery(false));
			Assert.Equal(0, boites);
			Assert.IsType(Erreur(type), ex);
			Assert.Equal(ex.Message, bd.status);
			bd.fermer();
		}//ErreurSansMessage

		[Fact]
		public void TypeInconnu()
		{
			// "mysql" is not a handled type, so every call is expected to return a default value
			// without throwing.
			BdManager bd = new BdManager("base1", "mysql");
			Assert.False(bd.ouvrir());
			Assert.False(bd.ChangeDataBase("base2"));
			Assert.Equal(0, bd.ExecuteNonQuery());
			Assert.Equal(0, bd.ExecuteScalar());
			Assert.False(bd.Read());
			Assert.Equal("", bd.GetString(0));
			Assert.Equal(0, bd.GetInt32(0));
			Assert.Equal(0L, bd.GetInt64(0));
			Assert.Equal(0f, bd.GetFloat(0));
			Assert.False(bd.GetBoolean(0));
			Assert.Null(bd.GetValue(0));
			Assert.True(bd.IsDBNull(0));
			Assert.Equal(DateTime.MinValue, bd.GetDateTime(0));
			Assert.Equal("", bd.FormatDate(DateTime.Now));
			Assert.Equal("", bd.FormatMax("n"));
			Assert.Empty(bd.LoadDataSet().Tables);
			Assert.Equal(0, bd.getCompteur("n", "s"));
		}//TypeInconnu
	}
}
