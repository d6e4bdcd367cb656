using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using _3S.RtsConfigurator.Frontend;


namespace _3S.RtsConfigurator.Backend
{
	public class WindowsMake : IBackend
	{
		private string _stName = "Windows Make File";
		private string _stDescription = "Creates a windows make file with relative folders in windows notation and the notation: Componentname.o : Sourcefile.c";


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
					// The extension is always appended here, so callers pass the base name without
					// one. An empty name gets no extension and is only reported on the console.
					stFile += ".mk";
				}
				else
				{
					Console.WriteLine("Error while writing file: \r\nThe filename is empty");
				}
			}
			catch (Exception excep)
			{
				//fnom länge 0
				Console.WriteLine("An invalid string is used.");
				Console.WriteLine(excep.ToString());
			}

			//Create a stream for writing file   
			StreamWriter writer = null;
			try 
			{
				// The file is overwritten, not appended to, and written as ISO-8859-1.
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
				string stLine = "";

				// Components loop--------------------( START
				foreach (ComponentName componentName in components.GetComponentNames())
				{
					// Only active components contribute rules.
					if (false == components.Active(componentName))
					{
						continue;
					}

					stLine = "";
					ComponentParameters cmpParams = components.Get(componentName);

					// Files-------------------------------------( START
					foreach (SourceFile file in cmpParams.SourceFiles)
					{
						// The object name is the file name up to its first dot, so "cmp.util.c"
						// gives "cmp.o", not "cmp.util.o".
						stLine = file.FileName.Substring(0, file.FileName.IndexOf("."));
						stLine += ".o : ";
						// The source path is relative to the output file, so the make file must
						// stay in the folder it was generated in. Example line: "SysMem.o :
						// ..\src\SysMem.c".
						stLine += Relative.GenerateRelativePath(stFile, file.FullFileName);

						writer.WriteLine(stLine);
					}
					// Files-------------------------------------) END
				}
				// Components loop--------------------) END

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
