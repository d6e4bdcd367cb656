using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using _3S.RtsConfigurator.Frontend;

namespace _3S.RtsConfigurator.Backend
{
	public class SourcesList : IBackend
	{
		private string _stName = "Sources List";
		private string _stDescription = "Creates a list of all used source in linux notation and relative path adresses of all used source files.";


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
			bool firstLine = false;
			ComponentCollection components	= frontend.Components;
			ArrayList arrSort = new ArrayList();

			// Make sure that the extension is correct
			try
			{
				if (false == stFile.Equals(string.Empty))
				{    
					// The ".lst" extension is always appended. An empty name is only reported on
					// the console.
					stFile += ".lst";
				}
				else
				{
					Console.WriteLine("Error while writing file: \r\nThe filename is empty");
				}
			}
			catch (Exception excep)
			{
				Console.WriteLine("An incorrect string is used.");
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
				// Suchen von allen includet componenten
				foreach (ComponentName componentName in components.GetComponentNames())
				{
					if (false == components.Active(componentName))
					{
						continue;
					}					

					// Aktion für Files
					ComponentParameters cmpParams = components.Get(componentName);
					foreach (SourceFile file in cmpParams.SourceFiles)
					{
						// The path is made relative to the list file, then backslashes become
						// forward slashes. Example: "..\src\a.c" becomes "../src/a.c".
						arrSort.Add(Relative.GenerateRelativePath(stFile, file.FullFileName).Replace("\\","/"));
					}
				}

				// Das Array sortieren
				arrSort.Sort();

				// Dieses Array in die Datei schreiben
				string _stLine ="";
				foreach (string _stFile in arrSort)
				{
					// The first entry opens the "SRCS =" assignment. Every later entry first ends
					// the previous line with " \" so that make reads the list as one continued
					// line.
					if(false == firstLine)
					{
						_stLine	= "SRCS =\t";
						firstLine = true; 
					} 
					else 
					{
						writer.WriteLine(" \\");
						_stLine = "\t\t";
					}

					_stLine += _stFile;

					// Zeile in *.lst schreiben
					writer.Write(_stLine);
				}

				// This ends the last entry without a continuation backslash. With no sources, the
				// file holds only this line break.
				writer.WriteLine("");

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
