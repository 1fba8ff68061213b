// Stand-in for the IIS metabase as DirectoryServices reaches it on Windows: a text file (IIS_METABASE,
// metabase.txt by default) of "path property value" lines. A property that is not there is empty.
// Dispose comes from Component, as on Windows; the file holds nothing to release.
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices {
	public class DirectoryEntry : ComponentModel.Component {
		private readonly string m_Path;
		private readonly Dictionary<string, object> m_Put = new Dictionary<string, object>();

		public DirectoryEntry(string path) { m_Path = path; }

		private static string File
		{
			get { return Environment.GetEnvironmentVariable("IIS_METABASE") ?? "metabase.txt"; }
		}

		private static List<string[]> Rows()
		{
			return IO.File.ReadAllLines(File).Select(line => line.Split(new[] { ' ' }, 3)).Where(row => row.Length == 3).ToList();
		}

		public PropertyCollection Properties
		{
			get { return new PropertyCollection(m_Path, Rows()); }
		}

		public object Invoke(string methodName, params object[] args)
		{
			if (methodName != "Put")
				throw new NotSupportedException(methodName);
			m_Put[(string)args[0]] = args[1];
			return null;
		}

		public void CommitChanges()
		{
			List<string[]> rows = Rows();
			foreach (KeyValuePair<string, object> put in m_Put)
			{
				string[] row = rows.FirstOrDefault(r => r[0] == m_Path && r[1] == put.Key);
				if (row == null)
					rows.Add(row = new[] { m_Path, put.Key, "" });
				row[2] = put.Value.ToString();
			}
			IO.File.WriteAllLines(File, rows.Select(row => string.Join(" ", row)));
		}
	}

	public class PropertyCollection {
		private readonly string m_Path;
		private readonly List<string[]> m_Rows;

		public PropertyCollection(string path, List<string[]> rows) { m_Path = path; m_Rows = rows; }

		public PropertyValueCollection this[string propertyName]
		{
			get
			{
				PropertyValueCollection values = new PropertyValueCollection();
				values.AddRange(m_Rows.Where(row => row[0] == m_Path && row[1] == propertyName).Select(row => row[2]));
				return values;
			}
		}
	}

	public class PropertyValueCollection : List<object> { }
}
