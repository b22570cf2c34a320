// Stand-in for TNet's Tools (TNet can't be had here): a small working replacement written from the game's calls.
using System;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;

namespace TNet
{
	/// <summary>
	/// File helpers working in the documents folder (the engine's data folder), the machine's addresses (loopback only:
	/// nothing here touches the network) and the log file.
	/// </summary>

	static public class Tools
	{
		/// <summary>
		/// The documents folder: the engine's data folder (created on use).
		/// </summary>

		static public string documentsPath
		{
			get
			{
				string path = Engine.dataPath;
				if (string.IsNullOrEmpty(path)) path = Path.GetFullPath("data");
				if (!Directory.Exists(path)) Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// The documents folder itself.
		/// </summary>

		static public string GetDocumentsPath () { return documentsPath; }

		/// <summary>
		/// The full path of a file in the documents folder (an absolute path is returned as it is).
		/// </summary>

		static public string GetDocumentsPath (string path)
		{
			if (string.IsNullOrEmpty(path)) return documentsPath;
			if (Path.IsPathRooted(path)) return path;
			return Path.Combine(documentsPath, path.Replace('\\', '/'));
		}

		/// <summary>
		/// This machine's address as others would see it. Here it is the loopback address: the game never leaves this machine.
		/// </summary>

		static public IPAddress externalAddress { get { return IPAddress.Loopback; } }

		/// <summary>
		/// This machine's address on its local network: the loopback address here.
		/// </summary>

		static public IPAddress localAddress { get { return IPAddress.Loopback; } }

		/// <summary>
		/// The full path of an existing file: as given if it exists, else in the documents folder. Null if there is none.
		/// </summary>

		static public string FindFile (string path)
		{
			if (string.IsNullOrEmpty(path)) return null;

			try
			{
				string doc = GetDocumentsPath(path);
				if (File.Exists(doc)) return doc;
				if (File.Exists(path)) return Path.GetFullPath(path);
			}
			catch (Exception) { }
			return null;
		}

		/// <summary>
		/// Read a whole file (looked up with FindFile). Null if it doesn't exist.
		/// </summary>

		static public byte[] ReadFile (string path)
		{
			string full = FindFile(path);
			if (full == null) return null;
			try { return File.ReadAllBytes(full); }
			catch (Exception) { return null; }
		}

		/// <summary>
		/// Write a whole file (a relative path goes to the documents folder), creating its folder.
		/// With 'createBackup' an existing file is first copied to a .backup file. Returns whether it worked.
		/// </summary>

		static public bool WriteFile (string path, byte[] data, bool createBackup = false)
		{
			if (string.IsNullOrEmpty(path)) return false;

			try
			{
				string full = GetDocumentsPath(path);
				string dir = Path.GetDirectoryName(full);
				if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
				if (createBackup && File.Exists(full)) File.Copy(full, full + ".backup", true);
				File.WriteAllBytes(full, data ?? new byte[0]);
				return true;
			}
			catch (Exception) { return false; }
		}

		/// <summary>
		/// Delete a file (looked up with FindFile). Returns whether one was deleted.
		/// </summary>

		static public bool DeleteFile (string path)
		{
			string full = FindFile(path);
			if (full == null) return false;
			try { File.Delete(full); return true; }
			catch (Exception) { return false; }
		}

		/// <summary>
		/// Full paths of the files in a folder (relative folders are in the documents folder), optionally with subfolders. Null if there is no such folder.
		/// </summary>

		static public string[] GetFiles (string folder, bool recursive = false)
		{
			try
			{
				string full = GetDocumentsPath(folder);
				if (!Directory.Exists(full)) return null;
				string[] files = Directory.GetFiles(full, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
				Array.Sort(files, StringComparer.Ordinal);
				return files;
			}
			catch (Exception) { return null; }
		}

		/// <summary>
		/// Read a text file into the list, one entry a line (empty lines skipped).
		/// </summary>

		static public void LoadList (string path, List<string> list)
		{
			byte[] data = ReadFile(path);
			if (data == null) return;
			string[] lines = Encoding.UTF8.GetString(data).Split('\n');

			for (int i = 0; i < lines.Length; ++i)
			{
				string line = lines[i].Trim();
				if (line.Length > 0) list.Add(line);
			}
		}

		/// <summary>
		/// Write the list as a text file, one entry a line (the file is deleted if the list is empty).
		/// </summary>

		static public void SaveList (string path, List<string> list)
		{
			if (list == null || list.size == 0) { DeleteFile(path); return; }
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < list.size; ++i) sb.Append(list[i]).Append('\n');
			WriteFile(path, Encoding.UTF8.GetBytes(sb.ToString()));
		}

		/// <summary>
		/// Append a line to the log file (Log.txt in the documents folder).
		/// </summary>

		static public void LogFile (string text) { AppendText("Log.txt", text); }

		/// <summary>
		/// Append a line to a text file in the documents folder.
		/// </summary>

		static public void AppendText (string path, string text)
		{
			try
			{
				string full = GetDocumentsPath(path);
				string dir = Path.GetDirectoryName(full);
				if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
				File.AppendAllText(full, text + "\n");
			}
			catch (Exception) { }
		}
	}
}
