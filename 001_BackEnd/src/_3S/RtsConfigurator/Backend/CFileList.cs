using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using _3S.RtsConfigurator.Frontend;

namespace _3S.RtsConfigurator.Backend
{
	public class CFileList : IBackend
	{
		private string _stName = "C File List";
		private string _stDescription = "Generates a list of the names of all C files.";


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
					// The ".c_" extension is always appended. An empty name is only reported on
					// the console.
					stFile += ".c_";
				}
				else
				{
					Console.WriteLine("An error occured while writing file: \r\nThe filename is empty");
				}
			}
			catch (Exception excep)
			{
				//fnom länge 0
				Console.WriteLine("An invalid string is used:");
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
				Console.WriteLine("An error o:");
				Console.WriteLine(e.ToString());  // Error. 
			}

			// Start Writing
			try
			{
				// Variables
				ArrayList arrSort = new ArrayList(); 

				// Components loop--------------------( START
				foreach (ComponentName componentName in components.GetComponentNames())
				{
					if (false == components.Active(componentName))
					{
						continue;
					}

					ComponentParameters cmpParams = components.Get(componentName);

					// Files---------------------------------( START
					foreach (SourceFile file in cmpParams.SourceFiles)
					{
						// Only the bare file name is collected, without a folder. Files with the
						// same name in different components each appear, side by side after
						// sorting.
						arrSort.Add(file.FileName);
					}
					// Files---------------------------------) END
				}
				// Components loop--------------------) END

				// sort the array
				arrSort.Sort();

				// write the array to the file
				foreach (string stLine in arrSort)
				{
					writer.WriteLine(stLine);
				}

				// Close the file
				writer.Close();

				// Set creation date to now
				File.SetCreationTime(stFile, DateTime.Now);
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
