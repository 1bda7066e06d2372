// The example host: it does the ERP's part. It creates one Enlace.Services and reads calls from
// standard input, one a line: the method name and its arguments separated by "|".
using System;
using System.Reflection;
using System.Windows.Forms;

namespace Host
{
	class Program
	{
		static void Main ()
		{
			Enlace.Services services = new Enlace.Services ();
			string line;
			while ((line = Console.ReadLine ()) != null)
			{
				string[] parts = line.Split ('|');
				// Late bound, as a COM caller: the public method of that name and argument count.
				MethodInfo method = Array.Find (typeof (Enlace.Services).GetMethods (), m => m.Name == parts[0] && m.GetParameters ().Length == parts.Length - 1);
				ParameterInfo[] parameters = method.GetParameters ();
				object[] args = new object[parameters.Length];
				for (int i = 0; i < args.Length; i++)
					args[i] = parameters[i].ParameterType == typeof (bool) ? (object) bool.Parse (parts[i + 1]) : parts[i + 1];
				object result = method.Invoke (services, args);
				if (result != null)
					Console.WriteLine (result);
				Application.DoEvents ();
			}
		}
	}
}
