// Stand-in for the framework's System.Management (WMI), which Mono does not implement.
// It holds only the members AutoLogon calls, and answers the class Win32_UserAccount from
// this machine's /etc/passwd: an account whose shell is listed in /etc/shells is enabled,
// the others are disabled; the domain is the machine name.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
	/// <summary>
	/// A WQL query: SELECT properties FROM class [WHERE property=value].
	/// </summary>
	public class SelectQuery
	{
		/// <summary>
		/// The query's text.
		/// </summary>
		public string QueryString;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="sQueryString">The query's text.</param>
		public SelectQuery(string sQueryString)
		{
			QueryString=sQueryString;
		}
	}
	
	/// <summary>
	/// A property of a management object.
	/// </summary>
	public class PropertyData
	{
		/// <summary>
		/// The property's value.
		/// </summary>
		public object Value;
	}
	
	/// <summary>
	/// A management object: an instance of a WMI class.
	/// </summary>
	public class ManagementObject : Component
	{
		/// <summary>
		/// The object's properties, by name.
		/// </summary>
		public Dictionary<string,PropertyData> Properties=new Dictionary<string,PropertyData>(StringComparer.OrdinalIgnoreCase);
	}
	
	/// <summary>
	/// The objects that a query returns.
	/// </summary>
	public class ManagementObjectCollection : List<ManagementObject>, IDisposable
	{
		/// <summary>
		/// Releases the objects.
		/// </summary>
		public void Dispose()
		{
			Clear();
		}
	}
	
	/// <summary>
	/// Runs a query.
	/// </summary>
	public class ManagementObjectSearcher : Component
	{
		private SelectQuery query;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="query">The query to run.</param>
		public ManagementObjectSearcher(SelectQuery query)
		{
			this.query=query;
		}
		
		/// <summary>
		/// Runs the query.
		/// </summary>
		/// <returns>The objects that match, with the selected properties.</returns>
		public ManagementObjectCollection Get()
		{
			Match mQuery=Regex.Match(query.QueryString,@"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*(\w+))?\s*$",RegexOptions.IgnoreCase);
			if(!mQuery.Success) throw new ArgumentException("Invalid query: "+query.QueryString);
			if(!mQuery.Groups[2].Value.Equals("Win32_UserAccount",StringComparison.OrdinalIgnoreCase)) throw new NotSupportedException("Invalid class: "+mQuery.Groups[2].Value);
			string[] asSelected=mQuery.Groups[1].Value.Split(',').Select(s => s.Trim()).ToArray();
			
			// login shells
			HashSet<string> hsShells=new HashSet<string>(File.ReadAllLines("/etc/shells").Select(s => s.Trim()).Where(s => s.Length>0 && !s.StartsWith("#")));
			
			ManagementObjectCollection loObjects=new ManagementObjectCollection();
			foreach(string sLine in File.ReadAllLines("/etc/passwd"))
			{
				// name:password:uid:gid:comment:home:shell
				string[] asFields=sLine.Split(':');
				if(asFields.Length<7) continue;
				Dictionary<string,object> dAccount=new Dictionary<string,object>(StringComparer.OrdinalIgnoreCase);
				dAccount["Name"]=asFields[0];
				dAccount["Domain"]=Environment.MachineName;
				dAccount["Disabled"]=!hsShells.Contains(asFields[6]);
				
				// where
				if(mQuery.Groups[3].Success && !String.Equals(Convert.ToString(dAccount[mQuery.Groups[3].Value]),mQuery.Groups[4].Value,StringComparison.OrdinalIgnoreCase)) continue;
				
				// select
				ManagementObject oAccount=new ManagementObject();
				foreach(string sProperty in asSelected)
				{
					oAccount.Properties[sProperty]=new PropertyData { Value=dAccount[sProperty] };
				}
				loObjects.Add(oAccount);
			}
			return loObjects;
		}
	}
}
