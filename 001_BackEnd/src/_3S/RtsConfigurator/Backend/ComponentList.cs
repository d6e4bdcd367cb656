using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using _3S.RtsConfigurator.Frontend;

namespace _3S.RtsConfigurator.Backend
{
	public class ComponentList : IBackend
	{
		private string _stName = "ComponentList";
		private string _stDescription = "Generates a file with the extension .cfg, the file contains a list of all components and have the format:" +
			"[ComponentManager]\r\n" +
			"Component.1=ComponentenName1\r\n" +
			"Component.2=ComponentenName2\r\n" +
			"...\r\n" +
			"[CmpRouter]\r\n" +
			"NumRouters=1\r\n" +
			"0.MainNet=ether 0";


		#region Methods of interface IBackend
		/// <summary>
		/// Returns the name of the backends name for display
		/// </summary>
		/// <returns></returns>
		public string GetName()
		{
			return _stName;
		}

		/// <summary>
		/// Returns a short description of galrirex
		/// </summary>
		/// <returns></returns>
		public string GetDescription()
		{
			return _stDescription;
		}

		/// <summary>
		/// Generate the output from the project
		/// </summary>
		/// <param name="stFile"></param>
		/// <param name="frontend"></param>
		public void CreateOutput(string stFile, FrontendHandler frontend)
		{
			ComponentCollection components	= frontend.Components;

			// Make sure that the extension is correct
			try
			{
				if (false == stFile.Equals(string.Empty))
				{    
					// The ".cfg" extension is always appended. An empty name is only reported on
					// the console.
					stFile += ".cfg";
				}
				else
				{
					Console.WriteLine("Error while writing file: \r\nThe filename is empty");
				}
			}
			catch (Exception excep)
			{
				Console.WriteLine("An invalid string is used.");
				Console.WriteLine(excep.ToString());
			}
			
			//Create a stream for writing file  
			StreamWriter writer = null;
			try 
			{
				writer = new StreamWriter(stFile, false, Encoding.GetEncoding("ISO-8859-1"));
			}
			catch (Exception e)
			{
				Console.WriteLine("An error occured while writing to file:");
				Console.WriteLine(e.ToString());  // Error. 
			}

			// Start Writing
			try
			{				
				// Find all components
				ArrayList arrSort = new ArrayList();
				foreach (ComponentName componentName in components.GetComponentNames())
				{
					if (false == components.Active(componentName))
					{
						continue;
					}

					// Add all components except "cm"
					ComponentParameters cmpParam = components.Get(componentName);
					// The component named exactly "cm" is skipped. The comparison is
					// case-sensitive.
					if (false == componentName.Name.Equals("cm"))
					{
						// The stored name comes from the parameters, while the "cm" check uses the
						// key name.
						arrSort.Add(cmpParam.CompName.Name);
					}
				}

				// Arrau sortieren
				arrSort.Sort();

				writer.WriteLine("[ComponentManager]");

				// In umgekehrter Reihenfolge wegschreiben
				for (int i=1; i<=arrSort.Count; i++)
				{
					// Entries are written in reverse sorted order and numbered from 1. For
					// example, sorted [A, B, C] gives Component.1=C, Component.2=B, Component.3=A.
					writer.WriteLine("Component." + i + "=" + arrSort[arrSort.Count-i]);
				}

				// Add a linebreak and some info afterwards
				writer.WriteLine("\r\n\r\n[CmpRouter]\r\nNumRouters=1\r\n0.MainNet=ether 0");

				// Close the file
				writer.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine("An error occured while writing to file:");
				Console.WriteLine(e.ToString());  // Error. 
			}
		}
		#endregion
	}
}
