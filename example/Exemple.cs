/*
 * Runs one SQL command given on the command line through BdManager. A command starting with SELECT
 * (ignoring leading spaces and case) is printed as a tab-separated table with a header line. Any
 * other command prints the count returned by ExecuteNonQuery.
 */
using System;
using System.Data;
namespace Chercheur_de_pommes
{
	//Exemple <type> <base> "<SQL avec des ?>" [valeur…]
	public class Exemple
	{
		public static void Main(string[] args)
		{
			// The constructor takes the base name first and the type second, the reverse of the
			// command-line order.
			BdManager bd = new BdManager(args[1], args[0]);
			bd.ouvrir();
			bd.initCommand(args[2]);
			//Une valeur par ?, dans l'ordre
			for (int i = 3; i < args.Length; i++)
				bd.AddParameter("p" + (i - 3), args[i]);
			// LoadDataSet puts the result in a table named "T".
			if (args[2].TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase)) {
				DataTable T = bd.LoadDataSet().Tables["T"];
				string[] noms = new string[T.Columns.Count];
				for (int i = 0; i < noms.Length; i++)
					noms[i] = T.Columns[i].ColumnName;
				Console.WriteLine(string.Join("\t", noms));
				foreach (DataRow ligne in T.Rows)
					Console.WriteLine(string.Join("\t", ligne.ItemArray));
			}
			else Console.WriteLine(bd.ExecuteNonQuery());
			bd.fermer();
		}//Main
	}
}
