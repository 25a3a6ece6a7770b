// Stand-in de SQL Server, pour faire tourner ici le type « sql » de BdManager : un petit serveur
// TDS (ce que SqlClient envoie pour les appels de BdManager) qui passe chaque requête à SQLite,
// une base par fichier <dossier>/<nom>.db. Lancement : mono SqlServer.exe <port> <dossier>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;
namespace Chercheur_de_pommes
{
	public class SqlServer
	{
		public static string dossier; //Dossier des bases

		//Ecoute sur la boucle locale, un thread par connexion
		public static void Main(string[] args)
		{
			dossier = args[1];
			TcpListener ecoute = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			ecoute.Start();
			while (true) {
				TcpClient client = ecoute.AcceptTcpClient();
				new Thread(() => new Connexion(client.GetStream()).Servir()).Start();
			}
		}//Main
	}

	//Une connexion TDS et sa base SQLite
	class Connexion
	{
		static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		Stream flux;
		int taillePaquet = 4096;
		string baseLogin, baseCourante;
		SqliteConnection sqlite;
		long transactions; //Numéro, donc descripteur, de la dernière transaction
		MemoryStream tampon = new MemoryStream(); //Réponse en cours
		BinaryWriter w;

		public Connexion(Stream f)
		{
			flux = f;
			w = new BinaryWriter(tampon);
		}//Connexion

		//Lit les messages et y répond jusqu'à la fermeture
		public void Servir()
		{
			try {
				byte type, etat;
				byte[] m;
				while ((m = Lire(out type, out etat)) != null) {
					//Connexion reprise du pool : retour à la base du login
					if ((etat & 0x08) != 0 && baseCourante != baseLogin)
						Ouvrir(baseLogin);
					if (type == 0x12) Prelogin();
					else if (type == 0x10) Login(m);
					else if (type == 0x01) Batch(m);
					else if (type == 0x03) Rpc(m);
					else if (type == 0x0E) Transaction(m);
					Envoyer();
				}
			}
			catch (IOException) {
			}
			finally {
				flux.Close();
				if (sqlite != null) sqlite.Close();
			}
		}//Servir

		//Lit un message entier, en un ou plusieurs paquets ; null à la fermeture
		byte[] Lire(out byte type, out byte etat)
		{
			MemoryStream message = new MemoryStream();
			byte[] entete = new byte[8];
			type = etat = 0;
			do {
				if (!LireTout(entete)) return null;
				if (message.Length == 0) {
					type = entete[0];
					etat = entete[1];
				}
				byte[] donnees = new byte[(entete[2] << 8 | entete[3]) - 8];
				if (!LireTout(donnees)) return null;
				message.Write(donnees, 0, donnees.Length);
			} while ((entete[1] & 0x01) == 0);
			return message.ToArray();
		}//Lire

		bool LireTout(byte[] b)
		{
			for (int lu = 0, n; lu < b.Length; lu += n)
				if ((n = flux.Read(b, lu, b.Length - lu)) == 0) return false;
			return true;
		}//LireTout

		//Envoie la réponse en paquets de type 0x04
		void Envoyer()
		{
			byte[] r = tampon.ToArray();
			byte numero = 1;
			for (int debut = 0; debut < r.Length; debut += taillePaquet - 8) {
				int n = Math.Min(taillePaquet - 8, r.Length - debut);
				byte[] entete = { 0x04, (byte)(debut + n == r.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, numero++, 0 };
				flux.Write(entete, 0, 8);
				flux.Write(r, debut, n);
			}
			tampon.SetLength(0);
		}//Envoyer

		void Prelogin()
		{
			//Options VERSION, ENCRYPTION (0x02 : non), INSTOPT, THREADID, MARS
			int[] tailles = { 6, 1, 1, 4, 1 };
			int position = 26;
			for (int o = 0; o < 5; o++) {
				w.Write(new byte[] { (byte)o, (byte)(position >> 8), (byte)position, 0, (byte)tailles[o] });
				position += tailles[o];
			}
			w.Write(new byte[] { 0xFF, 16, 0, 0, 0, 0, 0, 0x02, 0, 0, 0, 0, 0, 0 });
		}//Prelogin

		void Login(byte[] m)
		{
			taillePaquet = BitConverter.ToInt32(m, 8);
			string nom = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 68), BitConverter.ToUInt16(m, 70) * 2);
			if (!Ouvrir(nom)) {
				Done(0x02, 0);
				return;
			}
			baseLogin = nom;
			Jeton(0xAD, j => {
				j.Write((byte)1);
				j.Write(new byte[] { 0x74, 0, 0, 4 });
				Texte(j, "SqlServer");
				j.Write(new byte[] { 16, 0, 0, 0 });
			});
			Env(1, Encoding.Unicode.GetBytes(nom), new byte[0], 2);
			Env(7, collation, new byte[0], 1);
			Env(4, Encoding.Unicode.GetBytes(taillePaquet.ToString()), new byte[0], 2);
			Done(0, 0);
		}//Login

		//Ouvre la base <dossier>/<nom>.db, ou répond une erreur si le fichier n'existe pas
		bool Ouvrir(string nom)
		{
			string fichier = Path.Combine(SqlServer.dossier, nom + ".db");
			if (!File.Exists(fichier)) {
				Erreur("Cannot open database \"" + nom + "\" requested by the login.");
				return false;
			}
			if (sqlite != null) sqlite.Close();
			sqlite = new SqliteConnection("Data Source=" + fichier);
			sqlite.Open();
			baseCourante = nom;
			return true;
		}//Ouvrir

		//ALL_HEADERS puis le texte ; « use [base] » change de base
		void Batch(byte[] m)
		{
			int debut = BitConverter.ToInt32(m, 0);
			string texte = Encoding.Unicode.GetString(m, debut, m.Length - debut);
			Match use = Regex.Match(texte, @"^\s*use\s+\[?([^\]]*?)\]?\s*;?\s*$", RegexOptions.IgnoreCase);
			if (!use.Success) {
				Executer(new SqliteCommand(texte, sqlite));
				return;
			}
			string ancienne = baseCourante;
			if (Ouvrir(use.Groups[1].Value)) {
				Env(1, Encoding.Unicode.GetBytes(baseCourante), Encoding.Unicode.GetBytes(ancienne), 2);
				Done(0, 0);
			}
			else Done(0x02, 0);
		}//Batch

		//sp_executesql : @stmt, @params, puis @p0, @p1… en NVARCHAR
		void Rpc(byte[] m)
		{
			//ALL_HEADERS, 0xFFFF, numéro de procédure, options
			int i = BitConverter.ToInt32(m, 0) + 6;
			SqliteCommand commande = new SqliteCommand("", sqlite);
			while (i < m.Length) {
				string nom = Encoding.Unicode.GetString(m, i + 1, m[i] * 2);
				//Nom, statut, 0xE7, longueur maximale, collation
				i += 1 + m[i] * 2 + 1 + 1 + 2 + 5;
				int longueur = BitConverter.ToUInt16(m, i);
				i += 2;
				string valeur = null;
				if (longueur != 0xFFFF) {
					valeur = Encoding.Unicode.GetString(m, i, longueur);
					i += longueur;
				}
				if (nom != "")
					commande.Parameters.AddWithValue(nom, (object)valeur ?? DBNull.Value);
				else if (commande.CommandText == "")
					commande.CommandText = valeur;
			}
			Executer(commande);
		}//Rpc

		//Demande au gestionnaire de transactions : 5 début, 7 validation, 8 annulation
		void Transaction(byte[] m)
		{
			int demande = BitConverter.ToUInt16(m, BitConverter.ToInt32(m, 0));
			try {
				new SqliteCommand(demande == 5 ? "BEGIN" : demande == 7 ? "COMMIT" : "ROLLBACK", sqlite).ExecuteNonQuery();
			}
			catch (Exception ex) {
				Erreur(ex.Message);
				Done(0x02, 0);
				return;
			}
			if (demande == 5)
				Env(8, BitConverter.GetBytes(++transactions), new byte[0], 1);
			else Env((byte)(demande == 7 ? 9 : 10), new byte[0], BitConverter.GetBytes(transactions), 1);
			Done(0, 0);
		}//Transaction

		//Exécute sur SQLite et répond les lignes, le nombre de lignes ou l'erreur
		void Executer(SqliteCommand commande)
		{
			//Un littéral 'aaaammjj[ hh:mm[:ss]]' est une date, comme SQL Server le lit : SQLite la garde en 'aaaa-mm-jj hh:mm:ss'
			commande.CommandText = Regex.Replace(commande.CommandText, @"'(\d{8}(?: \d\d:\d\d(?::\d\d)?)?)'", m => {
				DateTime d;
				return DateTime.TryParseExact(m.Groups[1].Value, new[] { "yyyyMMdd", "yyyyMMdd HH:mm", "yyyyMMdd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)
					? "'" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'" : m.Value;
			});
			string verbe = Regex.Match(commande.CommandText, @"^\s*(\w*)").Groups[1].Value.ToUpperInvariant();
			long debut = tampon.Length;
			try {
				using (SqliteDataReader lecteur = commande.ExecuteReader()) {
					if (lecteur.FieldCount == 0) {
						if (verbe == "INSERT" || verbe == "UPDATE" || verbe == "DELETE")
							Done(0x10, lecteur.RecordsAffected);
						else Done(0, 0);
						return;
					}
					List<object[]> lignes = new List<object[]>();
					while (lecteur.Read()) {
						object[] ligne = new object[lecteur.FieldCount];
						lecteur.GetValues(ligne);
						lignes.Add(ligne);
					}
					//COLMETADATA
					byte[][] types = new byte[lecteur.FieldCount][];
					w.Write((byte)0x81);
					w.Write((ushort)types.Length);
					for (int c = 0; c < types.Length; c++) {
						types[c] = TypeColonne(lecteur.GetDataTypeName(c), lignes, c);
						w.Write(0);
						w.Write((ushort)0x0001);
						w.Write(types[c][0]);
						if (types[c][0] == 0xE7) {
							w.Write((ushort)8000);
							w.Write(collation);
						}
						else w.Write(types[c][1]);
						Texte(w, lecteur.GetName(c));
					}
					foreach (object[] ligne in lignes) {
						w.Write((byte)0xD1);
						for (int c = 0; c < types.Length; c++)
							Valeur(types[c], ligne[c]);
					}
					Done(0x10, lignes.Count);
				}
			}
			catch (Exception ex) {
				tampon.SetLength(debut);
				Erreur(ex.Message);
				Done(0x02, 0);
			}
		}//Executer

		//Type SQL Server d'une colonne (jeton TDS, taille) selon son type déclaré
		static byte[] TypeColonne(string declare, List<object[]> lignes, int c)
		{
			switch (Regex.Replace(declare.ToUpperInvariant(), @"\(.*", "").Trim()) {
				case "INT": case "INTEGER": return new byte[] { 0x26, 4 };
				case "BIGINT": return new byte[] { 0x26, 8 };
				case "REAL": return new byte[] { 0x6D, 4 };
				case "FLOAT": return new byte[] { 0x6D, 8 };
				case "BIT": return new byte[] { 0x68, 1 };
				case "DATETIME": return new byte[] { 0x6F, 8 };
				case "":
					//Sans type déclaré (COUNT(*), MAX(…)) : int si les valeurs sont des entiers qui tiennent
					if (lignes.TrueForAll(l => l[c] is DBNull || (l[c] is long && (long)l[c] == (int)(long)l[c])))
						return new byte[] { 0x26, 4 };
					break;
			}
			return new byte[] { 0xE7, 0 };
		}//TypeColonne

		//Une valeur d'une ligne, nulle selon son type
		void Valeur(byte[] type, object v)
		{
			if (type[0] == 0xE7) {
				if (v is DBNull) w.Write((ushort)0xFFFF);
				else {
					byte[] b = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
					w.Write((ushort)b.Length);
					w.Write(b);
				}
				return;
			}
			if (v is DBNull) {
				w.Write((byte)0);
				return;
			}
			w.Write(type[1]);
			if (type[0] == 0x26 && type[1] == 4) w.Write(Convert.ToInt32(v));
			else if (type[0] == 0x26) w.Write(Convert.ToInt64(v));
			else if (type[0] == 0x6D && type[1] == 4) w.Write(Convert.ToSingle(v));
			else if (type[0] == 0x6D) w.Write(Convert.ToDouble(v));
			else if (type[0] == 0x68) w.Write(Convert.ToBoolean(v));
			else {
				//Jours depuis le 1/1/1900, puis trois-centièmes de seconde depuis minuit
				DateTime d = Convert.ToDateTime(v, CultureInfo.InvariantCulture);
				w.Write((d.Date - new DateTime(1900, 1, 1)).Days);
				w.Write((int)(d.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond));
			}
		}//Valeur

		//Jeton de longueur variable : type, longueur sur 2 octets, contenu
		void Jeton(byte jeton, Action<BinaryWriter> contenu)
		{
			MemoryStream m = new MemoryStream();
			contenu(new BinaryWriter(m));
			w.Write(jeton);
			w.Write((ushort)m.Length);
			w.Write(m.ToArray());
		}//Jeton

		//ENVCHANGE : ancienne et nouvelle valeur, longueur en unités (2 pour du texte)
		void Env(byte type, byte[] nouveau, byte[] ancien, int unite)
		{
			Jeton(0xE3, j => {
				j.Write(type);
				j.Write((byte)(nouveau.Length / unite));
				j.Write(nouveau);
				j.Write((byte)(ancien.Length / unite));
				j.Write(ancien);
			});
		}//Env

		void Erreur(string message)
		{
			Jeton(0xAA, j => {
				j.Write(50000);
				j.Write((byte)1);
				j.Write((byte)16);
				j.Write((ushort)message.Length);
				j.Write(Encoding.Unicode.GetBytes(message));
				Texte(j, "SqlServer");
				Texte(j, "");
				j.Write(1);
			});
		}//Erreur

		void Done(ushort etat, long lignes)
		{
			w.Write((byte)0xFD);
			w.Write(etat);
			w.Write((ushort)0);
			w.Write(lignes);
		}//Done

		//Texte précédé de sa longueur en caractères sur un octet
		static void Texte(BinaryWriter j, string s)
		{
			j.Write((byte)s.Length);
			j.Write(Encoding.Unicode.GetBytes(s));
		}//Texte
	}
}
